/*
 * Declares the Unicode kernel32 calls for reading and writing INI files; Form1 reads setup.ini
 * through them, and GetPrivateProfileString returns the number of characters it copied into
 * RetVal.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace WindowsAPI
{
    class IniFile
    {
        [DllImport("kernel32", CharSet= CharSet.Unicode)]
        public static extern long WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        [DllImport("kernel32", CharSet= CharSet.Unicode)]
        public static extern int GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        [DllImport("kernel32", CharSet= CharSet.Unicode)]
        public static extern int GetPrivateProfileInt(string Section, string Key, int Default, string FilePath);
    }
}
