// Stand-in for the Windows shell's Script Host Object Model (IWshRuntimeLibrary), compiled into
// Setup when not on Windows. It holds only the members ShortcutHelper calls; Save writes the
// shortcut file as plain lines: target, arguments, icon and description.
using System.IO;

namespace IWshRuntimeLibrary
{
    class WshShell
    {
        public object CreateShortcut(string PathLink)
        {
            return new IWshShortcut(PathLink);
        }
    }

    /// <summary>
    /// An interface on Windows; a class here, as nothing else implements it.
    /// </summary>
    class IWshShortcut
    {
        private readonly string m_pathLink;

        public IWshShortcut(string pathLink)
        {
            m_pathLink = pathLink;
        }

        public string TargetPath { get; set; }
        public string Arguments { get; set; }
        public string IconLocation { get; set; }
        public string Description { get; set; }

        public void Save()
        {
            File.WriteAllLines(m_pathLink, new string[] { TargetPath, Arguments, IconLocation, Description });
        }
    }
}
