using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Setup.Tests
{
    /// <summary>
    /// Lays out the stand-in Windows machine that Setup installs into: a fresh working directory
    /// for the Windows folder, with System32 and SysWOW64, and a registry folder whose HKLM Run key
    /// exists. Mono reads MONO_REGISTRY_PATH once a process, so every test shares one registry.
    /// </summary>
    static class StandInMachine
    {
        public const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\RmTablet";
        public const string Caption = "Pen Tablet Driver Setup";
        public static readonly string Tablet = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tablet");

        private static readonly string m_root = Path.Combine(Path.GetTempPath(), "setup-tests-" + Guid.NewGuid().ToString("N"));

        static StandInMachine()
        {
            Directory.CreateDirectory(Path.Combine(m_root, "registry", "LocalMachine", "software", "microsoft", "windows", "currentversion", "run"));
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(m_root, "registry"));
            Environment.SetEnvironmentVariable("PATH", Path.Combine(Application.StartupPath, "path") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        /// <summary>
        /// Makes a fresh Windows folder the working directory and clears what an earlier install
        /// left in the registry and in the Tablet folder.
        /// </summary>
        public static void Lay()
        {
            string windows = Path.Combine(m_root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(windows, "System32"));
            Directory.CreateDirectory(Path.Combine(windows, "SysWOW64"));
            Environment.CurrentDirectory = windows;
            Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            if (Directory.Exists(Tablet))
            {
                Directory.Delete(Tablet, true);
            }
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Shows Form1 and clicks Install, as a user does.
        /// </summary>
        public static Form1 Install()
        {
            Form1 form = new Form1();
            form.Show();
            Field<Button>(form, "OnInstallButton").PerformClick();
            return form;
        }

        /// <summary>
        /// The lines the stand-ins logged, waiting up to five seconds for one that starts with
        /// last, as programs that Setup does not wait for log late.
        /// </summary>
        public static List<string> Log(string last)
        {
            List<string> lines = new List<string>();
            for (int i = 0; i < 50 && !lines.Any(line => line.StartsWith(last)); i++)
            {
                Thread.Sleep(100);
                lines = File.Exists("stubs.log") ? File.ReadAllLines("stubs.log").ToList() : lines;
            }
            return lines;
        }
    }
}
