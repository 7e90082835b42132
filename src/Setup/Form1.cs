/*
 * Runs an install sequence from one button. The handler first undoes a previous install: it
 * removes the Run entry, stops and removes the service, removes the virtual devices and kills
 * running processes. It then copies files into the Windows, System32, SysWOW64, vhid and common
 * application data folders, installs the device and service with helper tools, writes registry
 * entries, starts AtwtusbIcon.exe and creates shortcuts. Captions, version, shortcut settings and
 * the ShowMessage switch come from setup.ini through the kernel32 INI imports. OnLoad builds the
 * folder paths that every install step uses, so no step can run before the form has loaded.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.ComponentModel;
using Microsoft.Win32;
using System.IO;
using System.Text;
using System.Threading;

namespace Setup
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Created with the form; the click handler shows it, raises ProgressValue in steps of 10
        /// up to 100 and then calls Success.
        /// </summary>
        private StatusForm m_statusForm = new StatusForm();
        /// <summary>
        /// System32, SysWOW64 and Windows\vhid paths; they stay null until the Load event has run.
        /// </summary>
        private string winSys, winSysWow, vhid;
        private string m_iniPath;
        /// <summary>
        /// True only when setup.ini has ShowMessage=1; it decides whether the helper tools run in a
        /// normal or a hidden window.
        /// </summary>
        private bool m_bShowMsg;

        /// <summary>
        /// CreateSubKey creates any missing parent keys on this path, so RegisterShortcut does not
        /// depend on RegisterUninstall having run first.
        /// </summary>
        private const string ShortcutRegName = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\RmTablet\\Shortcut";

        public Form1()
        {
            InitializeComponent();

            // Application.StartupPath is the folder of the running executable, so setup.ini must
            // sit beside it; every later INI read uses this path.
            m_iniPath = Path.Combine(Application.StartupPath, "setup.ini");
            // GetPrivateProfileInt returns the default 0 when the key or the file is missing, so
            // ShowMessage=2 and a missing setup.ini both give false.
            m_bShowMsg = WindowsAPI.IniFile.GetPrivateProfileInt("Setup", "ShowMessage", 0, m_iniPath) == 1;
        }

        private void OnLoad(object sender, EventArgs e)
        {
            // For example, with Windows at C:\Windows, winSys becomes C:\Windows\System32 and vhid
            // becomes C:\Windows\vhid.
            winSys = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "System32");
            winSysWow = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "SysWOW64");
            vhid = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "vhid");

            StringBuilder Caption = new StringBuilder(128);//设置的标题
            // At most 127 characters plus a terminator fit in the 128-character buffer, and "USB
            // Tablet Manager" is used when the key is absent.
            WindowsAPI.IniFile.GetPrivateProfileString("Setup", "Caption", "USB Tablet Manager", Caption, 128, m_iniPath);

            m_statusForm.Text = Caption.ToString();
            m_statusForm.Owner = this; // put m_statusForm in front of this form

            this.Text = Caption.ToString();
            this.BringToFront();
        }

        private int RemoveVirtualDevice()
        {
            int nExitCode = 0;

            string fileName;
            // The choice follows the bitness of the operating system, not the bitness of this
            // process.
            if (!Environment.Is64BitOperatingSystem)
            {
                fileName = Path.Combine(Application.StartupPath, @"vhid\VHID_x86\devcon.exe");
            }
            else
            {
                fileName = Path.Combine(Application.StartupPath, @"vhid\VHID_x64\devcon.exe");
            }

            // Each call that fails gets its own message box, but only the second call's exit code
            // is returned; a missing devcon.exe makes both calls return 0.
            nExitCode = LaunchAppAndWait(fileName, "remove HID\\MyVirtualHidDevice&Col02", true, m_bShowMsg);
            if (nExitCode != 0)
                MessageBox.Show(String.Format("Remove HID: return code {0}", nExitCode));
            nExitCode = LaunchAppAndWait(fileName, "remove ROOT\\EMVIRTUALHID", true, m_bShowMsg);
            if (nExitCode != 0)
                MessageBox.Show(String.Format("Remove ROOT: return code {0}", nExitCode));

            return nExitCode;
        }

        /// <summary>
        /// Uses the devcon.exe and INF files that InstallFiles copied into Windows\vhid, so it has
        /// to run after InstallFiles; the ROOT device is installed first, and after a short pause
        /// the HID collection is updated.
        /// </summary>
        private void InstallVirtualDevice()
        {
            int nExitCode;
            string fileName = Path.Combine(vhid, @"devcon.exe");

            nExitCode = LaunchAppAndWait(fileName, "install " + vhid + "\\emrvhid.inf ROOT\\EMVIRTUALHID", true, m_bShowMsg);
            if (nExitCode != 0)
                MessageBox.Show(String.Format("Install emrvhid.inf: return code {0}", nExitCode));

            Thread.Sleep(10);

            nExitCode = LaunchAppAndWait(fileName, "update " + vhid + "\\moufiltr.inf HID\\MyVirtualHidDevice&Col02", true, m_bShowMsg);
            if (nExitCode != 0)
                MessageBox.Show(String.Format("Update moufiltr.inf: return code {0}", nExitCode));
        }

        /// <summary>
        /// Calls InstallService.exe from the setup folder twice, first with -i and the path of
        /// atwtusb.exe, then with -r, as the two message texts label them.
        /// </summary>
        private void InstallService()
        {
            int nExitCode;
            string fileName;
            if (!Environment.Is64BitOperatingSystem)
            {
                fileName = Path.Combine(Application.StartupPath, @"System\X32\InstallService.exe");
            }
            else
            {
                fileName = Path.Combine(Application.StartupPath, @"System\X64\InstallService.exe");
            }

            // The path points at System32, which InstallFiles fills from System\X32 or System\X64;
            // the install sequence calls this method only after InstallFiles.
            string sPath = Path.Combine(winSys, "atwtusb.exe");
            nExitCode = LaunchAppAndWait(fileName, "EMRService " + sPath + " -i", true, m_bShowMsg);
            if (nExitCode != 0)
                MessageBox.Show(String.Format("Install Service: return code {0}", nExitCode));
            Thread.Sleep(10);

            nExitCode = LaunchAppAndWait(fileName, "EMRService -r", true, m_bShowMsg);
            if (nExitCode != 0)
                MessageBox.Show(String.Format("Run Service: return code {0}", nExitCode));
        }

        /// <summary>
        /// Calls the tool with -k and then -u. It prefers the InstallService.exe that an earlier
        /// install left in System32 and uses the copy in the setup folder only when none is found
        /// there.
        /// </summary>
        private void UninstallService()
        {
            int nExitCode;

            string fileName = Path.Combine(winSys, "InstallService.exe");
            // Redirection is still on here, so if this process runs under WOW64 on a 64-bit
            // system, this check looks in SysWOW64.
            if (!File.Exists(fileName))
            {
                if (!Environment.Is64BitOperatingSystem)
                {
                    fileName = Path.Combine(Application.StartupPath, @"System\X32\InstallService.exe");
                }
                else
                {
                    fileName = Path.Combine(Application.StartupPath, @"System\X64\InstallService.exe");
                }
            }

            // When neither copy exists, LaunchAppAndWait returns 0 for both calls, so a first
            // install on a clean system shows no message.
            nExitCode = LaunchAppAndWait(fileName, "EMRService -k", true, m_bShowMsg);
            if (nExitCode != 0)
                MessageBox.Show(String.Format("Kill Service: return code {0}", nExitCode));

            nExitCode = LaunchAppAndWait(fileName, "EMRService -u", true, m_bShowMsg);
            if (nExitCode != 0)
                MessageBox.Show(String.Format("Uninstall Service: return code {0}", nExitCode));
        }

        /// <summary>
        /// Copies the files by OS bitness: RmTablet.exe into the Windows folder, the VHID files
        /// into Windows\vhid, the ProgramData tree into the common application data folder, and the
        /// System files plus aiptbl.ini into the system folders. Errors inside XCopyFile and
        /// DirectoryCopy are shown and skipped. A failing File.Copy throws out to the caller.
        /// </summary>
        private void InstallFiles()
        {
            if (!Environment.Is64BitOperatingSystem)
            {
                File.Copy(Path.Combine(Application.StartupPath, @"Windows\X32\RmTablet.exe"), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "RmTablet.exe"), true);
                XCopyFile(Path.Combine(Application.StartupPath, @"vhid\VHID_x86"), vhid);
                DirectoryCopy(Path.Combine(Application.StartupPath, "ProgramData"), Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), true);
                // File.Copy does not create folders, so this needs the Tablet folder to exist; the
                // DirectoryCopy above creates it when the source ProgramData folder has a Tablet
                // subfolder.
                File.Copy(Path.Combine(Application.StartupPath, "aiptbl.ini"), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Tablet\aiptbl.ini"), true);
                XCopyFile(Path.Combine(Application.StartupPath, @"System\X32"), winSys);
                File.Copy(Path.Combine(Application.StartupPath, "aiptbl.ini"), Path.Combine(winSys, "aiptbl.ini"), true);
            }
            else
            {
                // Turning redirection off lets a 32-bit process write the native System32 instead
                // of SysWOW64. If turning it off fails, every System32 and SysWOW64 write in this
                // block is skipped, while the vhid, ProgramData and Windows copies below still
                // run.
                IntPtr pOldValue = new IntPtr();
                if (WindowsAPI.Kernel32.Wow64DisableWow64FsRedirection(ref pOldValue))
                {
                    try
                    {
                        XCopyFile(Path.Combine(Application.StartupPath, @"System\X64"), winSys);
                        File.Copy(Path.Combine(Application.StartupPath, "aiptbl.ini"), Path.Combine(winSys, "aiptbl.ini"), true);

                        // Keeps one earlier WINTAB32.dll; the old Temp copy is deleted first
                        // because File.Move throws when its target exists. On a second install,
                        // the DLL from the first install becomes WINTAB32-.dll, and the DLL that
                        // was there before the first install moves to Temp.
                        if (File.Exists(Path.Combine(Application.StartupPath, @"Temp\WINTAB32-.dll")))
                        {
                            File.Delete(Path.Combine(Application.StartupPath, @"Temp\WINTAB32-.dll"));
                        }
                        if (File.Exists(Path.Combine(winSysWow, "WINTAB32-.dll")))
                        {
                            File.Move(Path.Combine(winSysWow, "WINTAB32-.dll"), Path.Combine(Application.StartupPath, @"Temp\WINTAB32-.dll"));
                        }
                        if (File.Exists(Path.Combine(winSysWow, "WINTAB32.dll")))
                        {
                            File.Move(Path.Combine(winSysWow, "WINTAB32.dll"), Path.Combine(winSysWow, "WINTAB32-.dll"));
                        }
                        File.Copy(Path.Combine(Application.StartupPath, @"System\WOW64\WINTAB32.dll"), Path.Combine(winSysWow, "WINTAB32.dll"), true);
                        File.Copy(Path.Combine(Application.StartupPath, "aiptbl.ini"), Path.Combine(winSysWow, "aiptbl.ini"), true);
                    }
                    finally
                    {
                        // Redirection is per thread; it is switched back once the System32 and
                        // SysWOW64 writes are done, or one of them has thrown.
                        WindowsAPI.Kernel32.Wow64RevertWow64FsRedirection(pOldValue);
                    }
                }
                XCopyFile(Path.Combine(Application.StartupPath, @"vhid\VHID_x64"), vhid);
                DirectoryCopy(Path.Combine(Application.StartupPath, "ProgramData"), Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), true);
                File.Copy(Path.Combine(Application.StartupPath, "aiptbl.ini"), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Tablet\aiptbl.ini"), true);
                File.Copy(Path.Combine(Application.StartupPath, @"Windows\X64\RmTablet.exe"), Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "RmTablet.exe"), true);
            }
        }

        /// <summary>
        /// Deletes the top-level files of Windows\vhid and the Tablet data folder, then the
        /// SysWOW64 WINTAB32.dll on 64-bit systems, then the named System32 files. On 64-bit
        /// systems the System32 deletes run with redirection off, so they reach the native folder.
        /// </summary>
        private void UninstallFiles()
        {
            IntPtr pOldValue = new IntPtr();
            bool bRedirectionDisabled = false;

            DeleteFiles(vhid);
            DeleteFiles(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tablet"));

            if (Environment.Is64BitOperatingSystem)
            {
                File.Delete(Path.Combine(winSysWow, "WINTAB32.dll"));
                bRedirectionDisabled = WindowsAPI.Kernel32.Wow64DisableWow64FsRedirection(ref pOldValue);
            }
            try
            {
                // File.Delete does nothing for a missing file, but any other failure skips the
                // remaining deletes and shows its message.
                File.Delete(Path.Combine(winSys, "AtwtusbIcon.exe"));
                File.Delete(Path.Combine(winSys, "atwtusb.exe"));
                File.Delete(Path.Combine(winSys, "Control Panel_Betteryless.exe"));
                File.Delete(Path.Combine(winSys, "InstallService.exe"));
                File.Delete(Path.Combine(winSys, "WINTAB32.dll"));
                File.Delete(Path.Combine(winSys, "aiptbl.ini"));
                File.Delete(Path.Combine(winSys, "EMRvhid.sys"));
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }

            // Redirection is restored only when this method turned it off.
            if (bRedirectionDisabled)
            {
                WindowsAPI.Kernel32.Wow64RevertWow64FsRedirection(pOldValue);
            }
        }

        /// <summary>
        /// Copies the files of srcDir into destDir, creating destDir if needed, and recurses into
        /// each subfolder when copySubDirs is set. A missing srcDir throws before the try and so
        /// reaches the caller. Any other error shows a message and ends the copy at that level, but
        /// each recursive call has its own handler, so a failure in one subfolder does not stop its
        /// siblings.
        /// </summary>
        private void DirectoryCopy(string srcDir, string destDir, bool copySubDirs)
        {
            DirectoryInfo dir = new DirectoryInfo(srcDir);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not found: " + srcDir);
            }
            try
            {
                DirectoryInfo[] dirs = dir.GetDirectories();
                if (!Directory.Exists(destDir))
                {
                    Directory.CreateDirectory(destDir);
                }
                FileInfo[] files = dir.GetFiles();
                foreach (FileInfo file in files)
                {
                    string filename = Path.Combine(destDir, file.Name);
                    file.CopyTo(filename, true);
                }
                if (copySubDirs)
                {
                    foreach (DirectoryInfo subDir in dirs)
                    {
                        // For example, ProgramData\Tablet\a.ico under the setup folder lands in
                        // the common application data folder as Tablet\a.ico.
                        string destDirName = Path.Combine(destDir, subDir.Name);
                        DirectoryCopy(subDir.FullName, destDirName, copySubDirs);
                    }
                }
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Copies only the top-level files of src into dest, overwriting existing files and
        /// ignoring subfolders; any error, such as a missing src or a file that cannot be
        /// overwritten, shows a message and skips the remaining files.
        /// </summary>
        private void XCopyFile(string src, string dest)
        {
            try
            {
                if (!Directory.Exists(dest)) Directory.CreateDirectory(dest);
                string[] files = Directory.GetFiles(src);
                foreach (string item in files)
                {
                    string path = Path.Combine(dest, Path.GetFileName(item));
                    File.Copy(item, path, true);
                }
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Deletes only the top-level files of path and leaves the folder and its subfolders. A
        /// missing folder does nothing, and the first delete that fails shows a message and stops
        /// the rest.
        /// </summary>
        private void DeleteFiles(string path)
        {
            try
            {
                if (Directory.Exists(path))
                {
                    string[] files = Directory.GetFiles(path);
                    foreach (string item in files)
                    {
                        File.Delete(item);
                    }
                }
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Starts exeName through the shell and, when wait is set, blocks until it exits and
        /// returns its exit code. A missing file returns 0 without starting anything, and
        /// wait=false returns 0 at once, so callers see both cases as success.
        /// </summary>
        private int LaunchAppAndWait(string exeName, string arguments, bool wait, bool show)
        {
            if (!File.Exists(exeName))
            {
                return 0;
            }

            ProcessStartInfo info = new ProcessStartInfo();
            info.Arguments = arguments;
            info.FileName = exeName;
            info.WindowStyle = show ? ProcessWindowStyle.Normal : ProcessWindowStyle.Hidden;
            info.CreateNoWindow = true;
            info.Verb = "runas"; // Provides that the process should be started with administrative permissions.
            // Verb takes effect only when UseShellExecute is true.
            info.UseShellExecute = true;

            int nExitCode = 0;
            // Disposing proc releases only this handle; the started program keeps running, which
            // lets wait=false start AtwtusbIcon.exe and return.
            using (Process proc = Process.Start(info))
            {
                if (wait)
                {
                    proc.WaitForExit();
                    nExitCode = proc.ExitCode;
                }
            }
            return nExitCode;
        }

        /// <summary>
        /// Adds a value named Application.ProductName, pointing at System32\AtwtusbIcon.exe, to the
        /// machine-wide Run key; it writes only when no such value exists, so an existing value
        /// with another path is kept.
        /// </summary>
        private void RegisterStartup()
        {
            RegistryKey parentKey;
            // On a 64-bit OS the 64-bit view is used, so even a 32-bit process writes the native
            // Run key and not its WOW6432Node copy.
            if (Environment.Is64BitOperatingSystem)
            {
                parentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                parentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }

            RegistryKey itemKey = parentKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
            if (!IsStartupItem())
            {
                itemKey.SetValue(Application.ProductName, Path.Combine(winSys, "AtwtusbIcon.exe"));
            }

            itemKey.Close();
            parentKey.Close();
        }

        /// <summary>
        /// Removes the Application.ProductName value from the same Run key and registry view that
        /// RegisterStartup uses; when nothing is registered the key is left unchanged.
        /// </summary>
        private void UnregisterStartup()
        {
            RegistryKey parentKey;
            if (Environment.Is64BitOperatingSystem)
            {
                parentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                parentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }

            RegistryKey itemKey = parentKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
            if (IsStartupItem())
            {
                itemKey.DeleteValue(Application.ProductName, false);
            }

            itemKey.Close();
            parentKey.Close();
        }

        /// <summary>
        /// Opens its own base key in the same view as the callers. Any value with that name counts
        /// as present, even an empty string, because GetValue returns null only when the value is
        /// missing.
        /// </summary>
        private bool IsStartupItem()
        {
            RegistryKey parentKey;
            if (Environment.Is64BitOperatingSystem)
            {
                parentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                parentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }

            using (parentKey)
            {
                // The Run key is left open: both callers hold it open around this call, and under
                // Mono two open keys on one path share a handle, so closing it would drop theirs.
                RegistryKey itemKey = parentKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                if (itemKey.GetValue(Application.ProductName) == null)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Creates or opens the RmTablet key under the machine-wide Uninstall key, which Windows
        /// reads to list installed programs, and fills it through the UninstallValue setter before
        /// closing both keys.
        /// </summary>
        private void RegisterUninstall()
        {
            RegistryKey parentKey;
            if (Environment.Is64BitOperatingSystem)
            {
                parentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                parentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }

            RegistryKey itemKey = parentKey.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\RmTablet", RegistryKeyPermissionCheck.ReadWriteSubTree);
            UninstallValue = itemKey;

            itemKey.Close();
            parentKey.Close();
        }

        /// <summary>
        /// A setter-only property that writes the uninstall entry into the key it is given; the
        /// caller owns that key and closes it afterwards. The uninstall command is the RmTablet.exe
        /// that InstallFiles copies into the Windows folder.
        /// </summary>
        private RegistryKey UninstallValue
        {
            set
            {
                RegistryKey itemKey = value;

                string sIcon = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Tablet\uninstall.ico");
                string sStrUn = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "RmTablet.exe");

                StringBuilder ProgramVersion = new StringBuilder(255);//版本
                // Both reads use 255-character buffers; a missing DisplayVersion gives an empty
                // string, which is still written.
                WindowsAPI.IniFile.GetPrivateProfileString("RemoveIconProgram", "DisplayVersion", "", ProgramVersion, 255, m_iniPath);
                StringBuilder Caption = new StringBuilder(255);//设置的标题
                WindowsAPI.IniFile.GetPrivateProfileString("Setup", "Caption", "USB Tablet Manager", Caption, 255, m_iniPath);

                itemKey.SetValue("Comments", "");
                itemKey.SetValue("Contact", "");
                itemKey.SetValue("DisplayIcon", sIcon);
                itemKey.SetValue("DisplayName", Caption.ToString());
                itemKey.SetValue("DisplayVersion", ProgramVersion.ToString());
                itemKey.SetValue("HelpLink", "");
                itemKey.SetValue("Publisher", "");
                itemKey.SetValue("UninstallString", sStrUn);
                itemKey.SetValue("URLInfoAbout", "");
                itemKey.SetValue("URLUpdateInfo", "");
            }
        }

        /// <summary>
        /// Kills every running process named AtwtusbIcon, Atwtusb or Control Panel_Betteryless; the
        /// install sequence calls it right before InstallFiles. All three loops share one try, so
        /// the first Kill that throws, for example on a process that has already exited, shows a
        /// message and leaves the rest running.
        /// </summary>
        private void TerminateProcess()
        {
            try
            {
                Process[] aiticon = Process.GetProcessesByName("AtwtusbIcon");
                Process[] atwtusb = Process.GetProcessesByName("Atwtusb");
                Process[] aiptbl = Process.GetProcessesByName("Control Panel_Betteryless");

                foreach (Process item in aiticon)
                {
                    item.Kill();
                }
                foreach (Process item in atwtusb)
                {
                    item.Kill();
                }
                foreach (Process item in aiptbl)
                {
                    item.Kill();
                }
            }
            catch (System.Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }

        /// <summary>
        /// Opens or creates the Shortcut key in the same registry view as the other entries; the
        /// ShortcutValue setter then creates the shortcuts and records their names in it.
        /// </summary>
        private void RegisterShortcut()
        {
            RegistryKey parentKey;
            if (Environment.Is64BitOperatingSystem)
            {
                parentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
            }
            else
            {
                parentKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
            }

            RegistryKey itemKey = parentKey.CreateSubKey(ShortcutRegName, RegistryKeyPermissionCheck.ReadWriteSubTree);
            ShortcutValue = itemKey;

            itemKey.Close();
            parentKey.Close();
        }

        /// <summary>
        /// Reads the [ProgramMenu] settings from setup.ini and passes them to ShortcutHelper for
        /// the folder, the application shortcut and the uninstall shortcut. The folder name and
        /// both shortcut file names are then stored in the given key.
        /// </summary>
        private RegistryKey ShortcutValue
        {
            set
            {
                RegistryKey itemKey = value;

                StringBuilder Folder = new StringBuilder(128);
                long rt = WindowsAPI.IniFile.GetPrivateProfileString("ProgramMenu", "ShortcutFolder", "", Folder, 128, m_iniPath);
                string shortcutFolder = Folder.ToString();

                // rt is the number of characters copied, so a missing or empty ShortcutFolder
                // gives 0, and then no shortcut and no registry value is written.
                if (rt <= 0)
                {
                    return;
                }

                StringBuilder shortcutFile = new StringBuilder(128);
                StringBuilder targetFile = new StringBuilder(128);
                StringBuilder iconFile = new StringBuilder(128);
                StringBuilder arguments = new StringBuilder(128);
                StringBuilder description = new StringBuilder(128);

                // Each missing key falls back to its default; with no TargetFile and no IconFile,
                // the application shortcut targets System32\Application.exe and uses
                // Application.ico from the Tablet data folder.
                WindowsAPI.IniFile.GetPrivateProfileString("ProgramMenu\\ApplicationSettings", "ShortcutFile", "Application.lnk", shortcutFile, 128, m_iniPath);
                string strShortcutFile = shortcutFile.ToString();
                WindowsAPI.IniFile.GetPrivateProfileString("ProgramMenu\\ApplicationSettings", "TargetFile", "Application.exe", targetFile, 128, m_iniPath);
                string strTargetFile = targetFile.ToString();
                WindowsAPI.IniFile.GetPrivateProfileString("ProgramMenu\\ApplicationSettings", "IconFile", "Application.ico", iconFile, 128, m_iniPath);
                string strIconFile = iconFile.ToString();
                WindowsAPI.IniFile.GetPrivateProfileString("ProgramMenu\\ApplicationSettings", "Arguments", "", arguments, 128, m_iniPath);
                string strArguments = arguments.ToString();
                WindowsAPI.IniFile.GetPrivateProfileString("ProgramMenu\\ApplicationSettings", "Description", "", description, 128, m_iniPath);
                string strDescription = description.ToString();

                string filename = Path.Combine(winSys, strTargetFile);
                string iconpath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tablet");
                string iconname = Path.Combine(iconpath, strIconFile);

                ShortcutHelper.CreateShortcutFolder(shortcutFolder);

                ShortcutHelper.CreateApplicationSettings(strShortcutFile, filename, iconname, strArguments, strDescription);

                itemKey.SetValue("ShortcutFolder", shortcutFolder);
                itemKey.SetValue("ApplicationSettings.ShortcutFile", strShortcutFile);

                // The same buffers are reused for the [ProgramMenu\Uninstall] section, and each
                // read overwrites the earlier text; the uninstall target is resolved in the
                // Windows folder instead of System32.
                WindowsAPI.IniFile.GetPrivateProfileString("ProgramMenu\\Uninstall", "ShortcutFile", "Uninstall.lnk", shortcutFile, 128, m_iniPath);
                strShortcutFile = shortcutFile.ToString();
                WindowsAPI.IniFile.GetPrivateProfileString("ProgramMenu\\Uninstall", "TargetFile", "Uninstall.exe", targetFile, 128, m_iniPath);
                strTargetFile = targetFile.ToString();
                WindowsAPI.IniFile.GetPrivateProfileString("ProgramMenu\\Uninstall", "IconFile", "Uninstall.ico", iconFile, 128, m_iniPath);
                strIconFile = iconFile.ToString();
                WindowsAPI.IniFile.GetPrivateProfileString("ProgramMenu\\Uninstall", "Arguments", "", arguments, 128, m_iniPath);
                strArguments = arguments.ToString();

                filename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), strTargetFile);
                iconname = Path.Combine(iconpath, strIconFile);

                ShortcutHelper.CreateUninstallSetup(strShortcutFile, filename, iconname, strArguments);

                itemKey.SetValue("Uninstall.ShortcutFile", strShortcutFile);
            }
        }

        /// <summary>
        /// Runs the whole install synchronously on the UI thread, raising the progress value by 10
        /// after each stage. InstallVirtualDevice and InstallService rely on files that
        /// InstallFiles has just copied, so those three calls have to keep this order.
        /// </summary>
        private void OnInstallButton_Click(object sender, EventArgs e)
        {
            // Nothing in this handler enables the buttons again, so the sequence cannot be started
            // twice or cancelled once it is running.
            this.OnInstallButton.Enabled = false;
            this.OnCancelButton.Enabled = false;

            m_statusForm.Show();
            m_statusForm.ProgressValue = 10;

            UnregisterStartup();
            m_statusForm.ProgressValue = 20;
            UninstallService();
            Thread.Sleep(20);
            m_statusForm.ProgressValue = 30;
            RemoveVirtualDevice();
            Thread.Sleep(20);
            m_statusForm.ProgressValue = 40;
            TerminateProcess();
            m_statusForm.ProgressValue = 50;
            InstallFiles();
            m_statusForm.ProgressValue = 60;
            InstallVirtualDevice();
            Thread.Sleep(20);
            m_statusForm.ProgressValue = 70;
            InstallService();
            m_statusForm.ProgressValue = 80;
            RegisterStartup();
            RegisterUninstall();
            m_statusForm.ProgressValue = 90;

            // Run AtwtusbIcon.exe
            IntPtr pOldValue = new IntPtr();
            // AtwtusbIcon.exe is started without waiting. On a 64-bit OS redirection is off during
            // the call, so both the File.Exists check and the launch use the native System32; if
            // turning it off fails, the program is not started.
            if (!Environment.Is64BitOperatingSystem)
            {
                LaunchAppAndWait(Path.Combine(winSys, "AtwtusbIcon.exe"), "", false, true);
            }
            else
            {
                if (WindowsAPI.Kernel32.Wow64DisableWow64FsRedirection(ref pOldValue))
                {
                    LaunchAppAndWait(Path.Combine(winSys, "AtwtusbIcon.exe"), "", false, true);

                    WindowsAPI.Kernel32.Wow64RevertWow64FsRedirection(pOldValue);
                }
            }
            m_statusForm.ProgressValue = 100;

            // RegisterShortcut writes nothing when setup.ini has no ShortcutFolder, and the
            // install still reaches Success.
            RegisterShortcut();

            m_statusForm.Success();
        }

        private void OnCancelButton_Click(object sender, EventArgs e)
        {
            // Closing the main form ends the Application.Run loop in Program.Main, and
            // Application.Exit also closes the owned status form if it is open.
            this.Close();
            Application.Exit();
        }
    }
}
