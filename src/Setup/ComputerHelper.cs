/*
 * Restarts Windows by running shutdown -f -r in a hidden cmd window, after the given delay in
 * seconds: 0 for RestartNow, 600 (ten minutes) for RestartLater.
 */
using System.Diagnostics;

namespace Setup
{
    class ComputerHelper
    {
        public static void RestartNow()
        {
            Restart("0");
        }

        public static void RestartLater()
        {
            Restart("600");
        }

        private static void Restart(string seconds)
        {
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.WindowStyle = ProcessWindowStyle.Hidden;
            psi.FileName = "cmd";
            psi.Arguments = "/C shutdown -f -r -t " + seconds;
            Process.Start(psi);
        }
    }
}
