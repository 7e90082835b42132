/*
 * Imports the calls that turn WOW64 file system redirection off and back on for the calling
 * thread; Revert takes the value that Disable stored.
 */
using System;
using System.Runtime.InteropServices;

namespace WindowsAPI
{
    class Kernel32
    {
        [DllImport("kernel32.dll", ExactSpelling=false, CharSet=CharSet.Unicode, SetLastError=true)]  
        public static extern bool Wow64DisableWow64FsRedirection(ref IntPtr ptr);

        [DllImport("kernel32.dll", ExactSpelling=false, CharSet=CharSet.Unicode, SetLastError=true)]  
        public static extern bool Wow64RevertWow64FsRedirection(IntPtr ptr);
    }
}
