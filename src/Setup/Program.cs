/*
 * Entry point; it enables visual styles and runs Form1's message loop on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace Setup
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
