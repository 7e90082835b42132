/*
 * Drives Form1 through a full install on the laid-out machine, then checks the copied files,
 * registry entries, shortcut files, the order of programs run and the status window. Each test
 * begins with StandInMachine.Lay, so files land in a fresh working directory and the Uninstall key
 * starts empty; one test edits setup.ini and restores it.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace Setup.Tests
{
    public class InstallTests
    {
        [Fact]
        public void InstallRunsEveryStepAndEndsInSuccess()
        {
            StandInMachine.Lay();
            // An old WINTAB32.dll in SysWOW64 lets the test check that the install keeps it as
            // WINTAB32-.dll before writing its own copy.
            File.WriteAllText(Path.Combine("SysWOW64", "WINTAB32.dll"), "old");

            using (Form1 form = StandInMachine.Install())
            {
                foreach (string file in new[] { "atwtusb.exe", "AtwtusbIcon.exe", "InstallService.exe", "WINTAB32.dll", "aiptbl.ini" })
                {
                    Assert.True(File.Exists(Path.Combine("System32", file)), file);
                }
                Assert.True(File.Exists(Path.Combine("SysWOW64", "aiptbl.ini")));
                Assert.Equal("", File.ReadAllText(Path.Combine("SysWOW64", "WINTAB32.dll")));
                Assert.Equal("old", File.ReadAllText(Path.Combine("SysWOW64", "WINTAB32-.dll")));
                Assert.True(File.Exists(Path.Combine("vhid", "emrvhid.inf")));
                Assert.True(File.Exists(Path.Combine("vhid", "moufiltr.inf")));
                Assert.True(File.Exists(Path.Combine(StandInMachine.Tablet, "aiptbl.ini")));
                Assert.True(File.Exists(Path.Combine(StandInMachine.Tablet, "uninstall.ico")));
                Assert.True(File.Exists("RmTablet.exe"));

                using (RegistryKey run = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run"))
                {
                    // The Run value is named after Application.ProductName, and only the file name
                    // at its end is checked.
                    Assert.EndsWith("AtwtusbIcon.exe", (string)run.GetValue(Application.ProductName));
                }
                using (RegistryKey entry = Registry.LocalMachine.OpenSubKey(StandInMachine.UninstallKey))
                {
                    Assert.Equal(StandInMachine.Caption, entry.GetValue("DisplayName"));
                    Assert.Equal("1.0.0", entry.GetValue("DisplayVersion"));
                    Assert.Equal("RmTablet.exe", entry.GetValue("UninstallString"));
                }
                using (RegistryKey shortcut = Registry.LocalMachine.OpenSubKey(StandInMachine.UninstallKey + @"\Shortcut"))
                {
                    Assert.Equal("Pen Tablet", shortcut.GetValue("ShortcutFolder"));
                    Assert.Equal("Tablet Settings.lnk", shortcut.GetValue("ApplicationSettings.ShortcutFile"));
                    Assert.Equal("Uninstall.lnk", shortcut.GetValue("Uninstall.ShortcutFile"));
                }
                // The shortcut's Save writes target, arguments, icon and description as one line
                // each, so the four lines are compared in that order, the arguments line being
                // empty.
                string[] settings = File.ReadAllLines(Path.Combine("Pen Tablet", "Tablet Settings.lnk"));
                Assert.Equal(new[] { Path.Combine("System32", "AtwtusbIcon.exe"), "", Path.Combine(StandInMachine.Tablet, "settings.ico"), "Sets up the pen tablet" }, settings);
                Assert.Equal("RmTablet.exe", File.ReadAllLines(Path.Combine("Pen Tablet", "Uninstall.lnk"))[0]);

                // Waiting for the AtwtusbIcon.exe line, expected last, gives every earlier program
                // time to log.
                List<string> log = StandInMachine.Log("AtwtusbIcon.exe");
                // Each line is cut to its first two words; the icon program's line is its name and
                // a space, which Split turns into "AtwtusbIcon.exe" and "", so "AtwtusbIcon.exe "
                // keeps its trailing space.
                string[] calls = log.Select(line => string.Join(" ", line.Split(' ').Take(2))).ToArray();
                Assert.Equal(new[]
                {
                    "InstallService.exe EMRService", "InstallService.exe EMRService",
                    "devcon.exe remove", "devcon.exe remove", "devcon.exe install", "devcon.exe update",
                    "InstallService.exe EMRService", "InstallService.exe EMRService", "AtwtusbIcon.exe "
                }, calls);
                // The last word of each InstallService line gives -k, -u, then the two device
                // removals, install and update, then -i, -r.
                Assert.Equal(new[] { "-k", "-u", "-i", "-r" }, log.Where(line => line.StartsWith("InstallService")).Select(line => line.Split(' ').Last()));

                StatusForm status = StandInMachine.Field<StatusForm>(form, "m_statusForm");
                Assert.Equal(100, status.ProgressValue);
                Assert.True(StandInMachine.Field<Button>(status, "OkButton").Visible);
                Assert.True(StandInMachine.Field<Button>(status, "OnRestartLaterButton").Visible);
            }
        }

        [Fact]
        public void NoShortcutFolderMakesNoShortcuts()
        {
            StandInMachine.Lay();
            string ini = Path.Combine(Application.StartupPath, "setup.ini");
            string text = File.ReadAllText(ini);
            // Drops every line starting with ShortcutFolder from the setup.ini beside the test
            // binaries, which every test reads.
            File.WriteAllLines(ini, text.Split('\n').Where(line => !line.StartsWith("ShortcutFolder")));
            try
            {
                using (Form1 form = StandInMachine.Install())
                {
                    Assert.False(Directory.Exists("Pen Tablet"));
                    using (RegistryKey shortcut = Registry.LocalMachine.OpenSubKey(StandInMachine.UninstallKey + @"\Shortcut"))
                    {
                        // The Shortcut key is still made, as Lay deleted the whole Uninstall key
                        // tree, but no value is written into it.
                        Assert.Empty(shortcut.GetValueNames());
                    }
                    Assert.True(StandInMachine.Field<Button>(StandInMachine.Field<StatusForm>(form, "m_statusForm"), "OkButton").Visible);
                }
            }
            finally
            {
                // Restoring in finally keeps later tests reading the full setup.ini even when an
                // assert fails.
                File.WriteAllText(ini, text);
            }
        }

        /// <summary>
        /// OkButton asks for a restart after 0 seconds and OnRestartLaterButton after 600, both
        /// through cmd /C shutdown.
        /// </summary>
        [Theory]
        [InlineData("OkButton", "cmd /C shutdown -f -r -t 0")]
        [InlineData("OnRestartLaterButton", "cmd /C shutdown -f -r -t 600")]
        public void RestartButtonAsksForItsRestart(string button, string restart)
        {
            StandInMachine.Lay();
            Form1 form = StandInMachine.Install();
            StatusForm status = StandInMachine.Field<StatusForm>(form, "m_statusForm");

            StandInMachine.Field<Button>(status, button).PerformClick();

            // Log waits for a line starting with cmd; the exact command line must then be among
            // the lines.
            Assert.Contains(restart, StandInMachine.Log("cmd"));
            // Clicking either button also hides the status window.
            Assert.False(status.Visible);
        }
    }
}
