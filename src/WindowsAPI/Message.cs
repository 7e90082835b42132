/*
 * Declares user32 SendMessage together with the WM_CLOSE and WM_COMMAND message codes and the IDOK
 * control id, for sending messages to a window handle.
 */
using System;
using System.Runtime.InteropServices;

namespace WindowsAPI
{
    class Message
    {
        public const uint WM_CLOSE = 0x0010;
        public const uint WM_COMMAND = 0x0111;
        public const UInt16 IDOK = 1;

        [DllImport("user32.dll", CharSet=CharSet.Auto)]
        public static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam); // return IntPtr
    }
}
