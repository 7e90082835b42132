/*
 * Imports user32 window lookups; FindWindowByCaption binds FindWindow with an IntPtr class
 * argument so that callers can pass IntPtr.Zero, and FindWindowEx searches a parent's children
 * starting after a given child.
 */
using System;
using System.Runtime.InteropServices;

namespace WindowsAPI
{
    class WindowHandle
    {
        [DllImport(@"user32.dll", EntryPoint="FindWindow", SetLastError=true)]
        public static extern IntPtr FindWindowByCaption(IntPtr ZeroOnly, string lpWindowName);

        [DllImport("User32.dll")]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImportAttribute("User32.dll")]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpClassName, string lpWindowName);
    }
}
