using System;
using System.IO;
using IWshRuntimeLibrary;

namespace Setup
{
    class ShortcutHelper
    {
        /// <summary>
        /// The Start-menu folder that CreateShortcutFolder made last; the shortcuts are saved in it.
        /// </summary>
        private static string m_shortcutFolder;

        /// <summary>
        /// Makes the folder under the all-users Start-menu Programs folder, if it is missing.
        /// </summary>
        public static void CreateShortcutFolder(string folder)
        {
            m_shortcutFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonPrograms), folder);
            Directory.CreateDirectory(m_shortcutFolder);
        }

        public static void CreateApplicationSettings(string shortcutFile, string targetFile, string iconFile, string arguments, string description)
        {
            CreateShortcut(shortcutFile, targetFile, iconFile, arguments, description);
        }

        public static void CreateUninstallSetup(string shortcutFile, string targetFile, string iconFile, string arguments)
        {
            CreateShortcut(shortcutFile, targetFile, iconFile, arguments, "");
        }

        /// <summary>
        /// Saves the shortcut through the Windows Script Host; an existing shortcut is overwritten.
        /// </summary>
        private static void CreateShortcut(string shortcutFile, string targetFile, string iconFile, string arguments, string description)
        {
            WshShell shell = new WshShell();
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(Path.Combine(m_shortcutFolder, shortcutFile));
            shortcut.TargetPath = targetFile;
            shortcut.IconLocation = iconFile;
            shortcut.Arguments = arguments;
            shortcut.Description = description;
            shortcut.Save();
        }
    }
}
