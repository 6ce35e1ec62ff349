/*
 * Registers an application with the Windows shell for the current user. It writes a ProgId under
 * HKCU\Software\Classes whose open command launches TargetAppInfo.FullPath with the opened file,
 * points file extensions at that ProgId, and puts a per-user tools folder with two batch files on
 * PATH. Install and Uninstall write or delete the ProgId; an extension only opens the app once
 * Install has also written the ProgId.
 */
using Pritatia.Efi.Logging;
using Microsoft.Win32;
using System;
using System.IO;
using System.Runtime.InteropServices;
using Pritatia.Efi.App;

namespace Pritatia.Efi.Apps.Windows
{
    internal class Installer
    {
        /// <summary>
        /// Directory of TargetAppInfo.FullPath; the icon path and both batch files are built from
        /// it.
        /// </summary>
        public string InstallRoot { get; private set; }

        const string DefaultRegistryKey = "";
        const string FriendlyTypeName = "Pritatia Efi Software";
        /// <summary>
        /// Built as Company.Name.1, so Company "A" and Name "B" give "A.B.1"; install, uninstall
        /// and every extension key must agree on it, so changing either property orphans earlier
        /// registrations.
        /// </summary>
        private string PritatiaEfiProgId
        {
            get
            {
                return TargetAppInfo.Company + "."
                     + TargetAppInfo.Name + ".1";
            }
        }
        private IInstallableApplication TargetAppInfo { get; }

        private IPritatiaLogger _logger;
        public Installer(IInstallableApplication installable, IPritatiaLogger? logger = null)
        {
            _logger = DebugLogger.SafeLogger(logger);
            TargetAppInfo = installable;
            InstallRoot = Path.GetDirectoryName(TargetAppInfo.FullPath);
        }
        private const string PATH_ENVVAR = "PATH";
        /// <summary>
        /// Appends %USERPROFILE%\.pritatia\tools to the user PATH only when a substring search does
        /// not already find it. It then rewrites hcmd.bat, which opens a cmd session with
        /// InstallRoot added to PATH, and henv.bat, which adds InstallRoot to the running session's
        /// PATH. Errors are logged, not thrown.
        /// </summary>
        public void CheckPaths()
        {
            try
            {
                string strTools = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".pritatia", "tools");
                // The appended ';' lets the tools folder be added directly as a new entry.
                string currpath = Environment.GetEnvironmentVariable(PATH_ENVVAR, EnvironmentVariableTarget.User) + ";";
                if (!currpath.Contains(strTools))
                {
                    Environment.SetEnvironmentVariable(PATH_ENVVAR, currpath + strTools, EnvironmentVariableTarget.User);
                }
                string pathCmdLine = Path.Combine(strTools, "hcmd.bat");
                Directory.CreateDirectory(strTools);
                // FileMode.Create truncates an existing file, so each call replaces both scripts
                // with the current InstallRoot.
                using (FileStream fs = new FileStream(pathCmdLine, FileMode.Create))
                {
                    StreamWriter sw = new StreamWriter(fs);

                    string line = "@cmd.exe /K \"set PATH=%PATH%;" + InstallRoot + "\"";

                    sw.WriteLine("@echo ************* Pritatia Command Line *************");
                    sw.WriteLine("@echo Current PATH Includes:" + InstallRoot);
                    sw.WriteLine(line);
                    sw.Flush();
                    sw.Close();
                }

                using (FileStream fs = new FileStream(Path.Combine(strTools, "henv.bat"), FileMode.Create))
                {
                    StreamWriter sw = new StreamWriter(fs);

                    string line = "@set PATH=%PATH%;" + InstallRoot;
                    sw.WriteLine(line);
                    sw.Flush();
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Installer::CheckPaths" + ex.Message);
            }
        }
        public void Install()
        {
            ProgId(true);
        }

        public void Uninstall()
        {
            ProgId(false);

            // The shell is notified after the deletion, as FileAssociation does after writing.
            SHChangeNotify(0x08000000, 0, IntPtr.Zero, IntPtr.Zero);
        }

        [DllImport("shell32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        static extern void SHChangeNotify(uint wEventId, uint uFlags, nint dwItem1, nint dwItem2);

        /// <summary>
        /// Works under HKCU, so no elevation is needed. Uninstall deletes the whole ProgId tree and
        /// tolerates a missing key; install writes the type name, a DefaultIcon at app.ico in
        /// InstallRoot, and shell\open\command.
        /// </summary>
        private void ProgId(bool install = true)
        {
            using (RegistryKey classesKey = Registry.CurrentUser.OpenSubKey("Software\\Classes", true))
            {
                if (!install)
                {
                    classesKey.DeleteSubKeyTree(PritatiaEfiProgId, false);
                    return;
                }
                using (RegistryKey productCompany = classesKey.CreateSubKey(PritatiaEfiProgId, true))
                {
                    productCompany.SetValue(DefaultRegistryKey, FriendlyTypeName);
                    productCompany.SetValue("FriendlyTypeName", FriendlyTypeName);

                    string iconPath = Path.Combine(InstallRoot, "app.ico");
                    productCompany.CreateSubKey("DefaultIcon", true).SetValue(DefaultRegistryKey, iconPath);

                    using (RegistryKey shellOpen = productCompany.CreateSubKey("shell", true)
                                    .CreateSubKey("open", true)
                                    .CreateSubKey("command", true))
                    {
                        string cmdExe = "\"" + TargetAppInfo.FullPath + "\"";
                        // The path is quoted, so an install path containing spaces stays whole in
                        // the command.
                        cmdExe += " \"%1\"";
                        // An install at C:\A B\app.exe thus writes "C:\A B\app.exe" "%1", and the
                        // shell puts the opened file's path in place of %1.
                        shellOpen.SetValue(DefaultRegistryKey, cmdExe);
                    }
                }
            }
        }
        /// <summary>
        /// Points the extension key named by ext at the ProgId, then notifies the shell unless
        /// notifyShell is false. Errors are logged, so one failed extension does not stop the
        /// callers' loops.
        /// </summary>
        public void FileAssociation(string ext, bool notifyShell = true)
        {
            try
            {
                using (RegistryKey ClassesKey = Registry.CurrentUser.OpenSubKey("Software\\Classes", true))
                {
                    using (RegistryKey keyExtInfo = ClassesKey.CreateSubKey(ext, true))
                    {
                        keyExtInfo.SetValue(DefaultRegistryKey, PritatiaEfiProgId);
                    }
                }
                if (notifyShell)
                {
                    SHChangeNotify(0x08000000, 0, IntPtr.Zero, IntPtr.Zero);
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Installer::FileAssociation error: " + ex.Message);
            }
        }
    }
}
