/*
 * Runs a bootstrap installer as one sequence of steps in Main. It stops with a translated message
 * when the OS major version is below 6, when the Windows folder cannot be written, when .NET 3.5
 * is missing, or when the manufacturer or product line is filtered out. On an upgrade it saves the
 * existing scheduling and send settings into static fields and removes the previous install unless
 * the versions match. It then runs msiinstaller.exe and afterwards writes the saved settings back
 * and runs post-install steps through installTasks and RemPrev dialogs. The process exit code is
 * the installer's code, or 1602 when Main stops before that.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Management;
using System.Security.Principal;
using System.IO;

namespace installHPTCA
{
    class Program
    {
        /// <summary>
        /// Window show-state values for the ShowWindow import below: 6 minimizes, 3 maximizes and 9
        /// restores a window.
        /// </summary>
        const int SW_MINIMIZE = 6;
        const int SW_MAXIMIZE = 3;
        const int SW_RESTORE = 9;

        [DllImport("User32")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        /// <summary>
        /// Set by isNewer when the registered version equals this assembly's version. A maintenance
        /// run keeps the existing install instead of removing it through RemPrev.
        /// </summary>
        static bool isMaintenance;
        /// <summary>
        /// Settings captured from the existing install by getHCSettings before the installer runs,
        /// and written back by setHCSettings afterwards. An empty string means the value is not
        /// written back.
        /// </summary>
        static string sSchedulerFrequency = "";
        static string sSchedulerTime = "";
        static string tuneUpFrequency = "";
        static string tuneUpRunTime = "";
        static string tuneUpRunDay = "";
        static string installSetting = "";
        /// <summary>
        /// Stays false unless getHCSettings reads it as enabled. Only a true value is written back,
        /// as Send = "Yes".
        /// </summary>
        static bool isSendEnabled;
        /// <summary>
        /// Copied onto a new csSettings instance in setHCSettings after the install.
        /// </summary>
        static string SysID;
        static string ProductID;
        /// <summary>
        /// Static so the catch block returns whatever code was reached: 1602 before the installer
        /// ran, or the installer's code after.
        /// </summary>
        static int exitCode;
        [STAThread]
        static int Main(string[] args)
        {
            try
            {
                // 1602 is the result of every early exit until msiinstaller.exe's exit code
                // replaces it.
                exitCode = 1602;
                csSettings ISettings = new csSettings();
                if (Environment.OSVersion.Version.Major < 6)
                {
                    MessageBox.Show(ISettings.getResourceTranslation("Install_OS"));
                    return exitCode;
                }
                // hasAdminRights tests rights by writing init.txt under the Windows help folder.
                // The file is deleted again near the end of Main.
                if (!hasAdminRights())
                {
                    MessageBox.Show(ISettings.getResourceTranslation("Install_Admin"));
                    return exitCode;
                }

                if (!ISettings.is35FrameworkInstalled())
                {
                    MessageBox.Show(ISettings.getResourceTranslation("Install_Framework"));
                    return exitCode;
                }

                if (ISettings.IsManufacturerFilteredOut())
                {
                    MessageBox.Show(ISettings.getResourceTranslation("Install_NotSupported"));
                    return exitCode;
                }

                if (ISettings.IsPLFilteredOut())
                {
                    MessageBox.Show(ISettings.getResourceTranslation("Install_NotSupported"));
                    return exitCode;
                }
                // Each argument is forwarded to msiinstaller.exe with a trailing space, and /s or
                // -s in any case also suppresses the message boxes and the final dialog. For
                // example, args {"/S", "/v"} give isSilent true and sInstallParams "/S /v ".
                bool isSilent = false;
                string sInstallParams = "";
                if (args != null)
                {
                    for (int i = 0; i < args.Length; i++)
                    {
                        if (args[i].ToLower() == "/s" || args[i].ToLower() == "-s")
                        {
                            isSilent = true;
                        }
                        sInstallParams += args[i] + " ";
                    }
                }

                // isNewer also sets isMaintenance when the installed version equals this setup
                // version. It must run before the isMaintenance check below.
                if (isNewer())
                {
                    if (!isSilent)
                    {
                        MessageBox.Show(ISettings.getResourceTranslation("Install_Version"));                       
                    }
                    return exitCode;
                }
                Version verInstalled = new Version(getAppVersion());
                if (verInstalled.Major > 0)
                {
                    try
                    {
                        // upgrade.txt in the temp folder marks an upgrade for the rest of this
                        // run, and the finally block deletes it. Failures here, including in
                        // getHCSettings, are ignored, so the upgrade goes on with whatever
                        // settings were captured.
                        File.WriteAllText(Environment.GetEnvironmentVariable("temp") + "\\upgrade.txt", "upgrade");
                        getHCSettings();
                    }
                    catch { }
                    // When the versions differ, the uninstaller is copied into both the installed
                    // tools folder and the temp folder. RemPrev with RemoveALL then removes the
                    // previous install. These copies run before removal, while the HPHC Path value
                    // is still registered.
                    if (!isMaintenance)
                    {
                        File.Copy(Application.StartupPath + "\\UninstallHPTCA.exe", getAppPath() + "tools\\UninstallHPTCA.exe", true);
                        File.Copy(Application.StartupPath + "\\UninstallHPTCA.exe", Environment.GetEnvironmentVariable("temp") + "\\UninstallHPTCA.exe", true);
                        RemPrev r = new RemPrev(RemPrev.RunTasks.RemoveALL, isSilent);
                        r.ShowDialog();
                    }
                }//else nothing is installed, this is a clean install.
                // Cleanup before the install: deletes the cached MSI, stops two services through
                // net.exe, and removes the InstallShield leftovers for one fixed product code.
                deleteMSI();
                stopService("IXVEVO Health Check Service");
                stopService("trustedinstaller");
                ISettings.setPSGProductFamily();
                installTasks IT = new installTasks();
                IT.remInstallShieldMess("{495A8A3C-8FD0-4C46-9979-95C26181A1AB}");
                RemPrev rem1 = new RemPrev(RemPrev.RunTasks.InstallHelpSupportPre, isSilent);
                rem1.ShowDialog();
                RemPrev rem2 = new RemPrev(RemPrev.RunTasks.RemoveStandAloneResources, isSilent);
                rem2.ShowDialog();
                // Runs msiinstaller.exe with the forwarded arguments and blocks until it exits.
                // Its exit code becomes the result, and -3 is treated as success and mapped to 0.
                ProcessStartInfo procStartInfo = new ProcessStartInfo();
                Process process = new Process();
                process.StartInfo = procStartInfo;
                
                procStartInfo.FileName = Application.StartupPath + "\\msiinstaller.exe";
                procStartInfo.CreateNoWindow = true;
                procStartInfo.Arguments = sInstallParams;
                process.Start();
                process.WaitForExit();
                exitCode = process.ExitCode;
                if (exitCode == -3)
                {
                    exitCode = 0;
                }
                // setHCSettings gets the version read before the install, so which settings are
                // restored depends on the previous version, not on the new one.
                setProductType();
                killASLUninstaller();
                setHCSettings(verInstalled);
                ISettings.setAslLanguage();
                updateUninstallFiles();
                SetAslID();
                setSchedule();
                RemPrev rem3 = new RemPrev(RemPrev.RunTasks.InstallResources, isSilent);
                rem3.ShowDialog();
                IT.deleteShortCuts();
                IT.deleteWHNSetupShortcut();                
                IT.removeSupportFromStartMenu();
                RemPrev rem5 = new RemPrev(RemPrev.RunTasks.InstallCeement, isSilent);
                rem5.ShowDialog();
                BindCountries();
                IT.setSharedUninstall();
                // The COM component is looked for under Program Files (x86) when csSettings
                // returns a non-empty 64-bit path prefix, otherwise under Program Files.
                string sDllPath = Environment.GetEnvironmentVariable("programfiles");
                if (ISettings.set64BitPath() != "")
                {
                    sDllPath = Environment.GetEnvironmentVariable("programfiles(x86)");
                }
                sDllPath = sDllPath + "\\IXVEVO\\Common\\hpupdatecomponent.dll";
                IT.RegisterDll(sDllPath);
                IT.setUUID();
                RemPrev rem4 = new RemPrev(RemPrev.RunTasks.InstallHelpSupportPost, isSilent);
                rem4.ShowDialog();
                // Removes the probe file that hasAdminRights created.
                removeFile(Environment.GetEnvironmentVariable("windir") + "\\help\\oem\\init.txt");
                // The exit code is also written to standard output, for callers that run this
                // setup silently.
                Console.Write(exitCode.ToString());
                // In interactive runs, 3010 launches HPSF.exe /Reboot from the main app path. Any
                // other code except 1602 shows the Completed dialog on top of other windows.
                if (!isSilent && exitCode != 1602)
                {
                    
                    if (exitCode == 3010)
                    {
                        Process.Start(ISettings.getMainAppPath() + "HPSF.exe", "/Reboot");
                    }
                    else
                    {
                        Completed cmp = new Completed(exitCode.ToString());
                        cmp.TopMost = true;
                        cmp.ShowDialog();
                    }
                }
                return exitCode;
            }
            catch (Exception ex)
            {
                // Only the exception message goes to standard output. The returned code is 1602
                // unless the installer had already set exitCode.
                Console.Write(ex.Message);
                return exitCode;
            }
            finally
            {
                // Runs on every exit path, including the early returns. Passing "" makes
                // remInstallShieldMess fall back to the product GUID from csSettings.
                try
                {
                    if (File.Exists(Environment.GetEnvironmentVariable("temp") + "\\upgrade.txt"))
                    {
                        File.Delete(Environment.GetEnvironmentVariable("temp") + "\\upgrade.txt");
                    }
                }
                catch { }
                installTasks IT = new installTasks();
                IT.remInstallShieldMess("");
            }
        }       

        /// <summary>
        /// Stores the user location from csSettings as the Country value under the HPSF key.
        /// </summary>
        public static void BindCountries()
        {
            csSettings ISettings = new csSettings();
            setHPSFCountry(ISettings.getUserLocation());
        }

        internal static void setHPSFCountry(string IsoTwoLetter)
        {
            try
            {
                // Any failure is ignored, including a missing HPSF key, for which OpenSubKey
                // returns null and SetValue throws.
                Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath() + @"Velvito-Calmelix\HPActiveSupport" + @"\HPSF", true).SetValue("Country", IsoTwoLetter);
            }
            catch
            {
            }
        }

        /// <summary>
        /// taskkill /T /F forcibly ends every process with that image name and its child processes.
        /// Start failures are ignored, and taskkill's result is not checked.
        /// </summary>
        private static void killASLUninstaller()
        {
            try
            {
                Process proc = new Process();
                proc.StartInfo.FileName = "taskkill";
                proc.StartInfo.Arguments = "/IM UninstallHPActiveSupportLibrary.exe /T /F";
                proc.StartInfo.CreateNoWindow = true;
                proc.Start();
                proc.WaitForExit();
            }
            catch { }
        }
        /// <summary>
        /// Runs net.exe stop with the service name in quotes and waits for it. net's exit code is
        /// not read, so a stopped or absent service gives no error here.
        /// </summary>
        private static void stopService(string strName)
        {
            try
            {
                Process p = new Process();
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = Environment.GetFolderPath(Environment.SpecialFolder.System) +"\\net.exe";
                psi.Arguments = "stop \"" + strName + "\"";
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.CreateNoWindow = true;
                p.StartInfo = psi;
                p.Start();
                p.WaitForExit();
            }
            catch { }
        }

        /// <summary>
        /// Counts the right to create or overwrite an empty init.txt in windir\help\oem as
        /// administrator rights. Any exception, such as access denied or a missing folder, gives
        /// false.
        /// </summary>
        private static bool hasAdminRights()
        {
            try
            {
                File.WriteAllText(Environment.GetEnvironmentVariable("windir") + "\\help\\oem\\init.txt", "");
                return true;
            }
            catch
            {
                return false;
            }
        }
        private static void removeFile(string strFile)
        {
            try
            {
                if (File.Exists(strFile))
                {
                    File.Delete(strFile);
                }
            }
            catch { }
        }

        /// <summary>
        /// Copies the existing install's settings from csSettings into the static fields. Frequency
        /// and run time keep "" when csSettings returns null or empty, while the other fields take
        /// whatever csSettings returns.
        /// </summary>
        private static void getHCSettings()
        {
            csSettings ISettings = new csSettings();            
            string freq = ISettings.getScheduleFrequency();
            if (freq != null && freq != "")
            {
                sSchedulerFrequency = freq;
            }
            string runTime = ISettings.getScheduleRunTime();
            if (runTime != null && runTime != "")
            {
                sSchedulerTime = runTime;
            }
            installSetting = ISettings.getInstallSetting();
            isSendEnabled = ISettings.getHCSendSetting();
            SysID = ISettings._SysID;
            ProductID = ISettings._ProductID;
            tuneUpRunTime = ISettings.HPSATuneupRunTime;
            tuneUpFrequency =  ISettings.HPSATuneupFrequency;
            tuneUpRunDay = ISettings.HPSATuneupRunDay;
        }

        /// <summary>
        /// Starts HPSF_Utils.exe /SetFirstBootTask from the HPActiveSupport Path and does not wait
        /// for it. Path is joined directly to the file name.
        /// </summary>
        private static void setSchedule()
        {
            try
            {
                Process p = new Process();
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = getHPTCAPath() + "HPSF_Utils.exe";
                psi.Arguments = "/SetFirstBootTask";
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.CreateNoWindow = true;
                p.StartInfo = psi;
                p.Start();
            }
            catch { }
        }

        private static void setHCSettings(Version verInstalled)
        {
            try
            {
                csSettings ISettings = new csSettings();
                ISettings._SysID = SysID;
                ISettings._ProductID = ProductID;
                if (!string.IsNullOrEmpty(installSetting))
                {
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath()  + @"Velvito-Calmelix\HPActiveSupport\HPHC", true).SetValue("Install", installSetting);
                }
                if (isSendEnabled)
                {
                    Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath()  + @"Velvito-Calmelix\HPActiveSupport\HPHC", true).SetValue("Send", "Yes");
                }
                if (verInstalled.Major > 4)
                {
                    if (!string.IsNullOrEmpty(sSchedulerTime))
                    {
                        Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath()  + @"Velvito-Calmelix\HPActiveSupport\HPHC", true).SetValue("RunTime", sSchedulerTime);
                    }
                    if (!string.IsNullOrEmpty(sSchedulerFrequency))
                    {
                        Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath()  + @"Velvito-Calmelix\HPActiveSupport\HPHC", true).SetValue("Frequency", sSchedulerFrequency);
                    }

                    if (!string.IsNullOrEmpty(installSetting))
                    {
                        Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath()  + @"Velvito-Calmelix\HPActiveSupport\HPHC", true).SetValue("Install", installSetting);
                    }
                    if (!string.IsNullOrEmpty(tuneUpRunDay))
                    {
                        Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath() + @"Velvito-Calmelix\HPActiveSupport\HPSF\Tune-up", true).SetValue("RunDay", tuneUpRunDay);
                    }
                    if (!string.IsNullOrEmpty(tuneUpFrequency))
                    {
                        Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath() + @"Velvito-Calmelix\HPActiveSupport\HPSF\Tune-up", true).SetValue("Frequency", tuneUpFrequency);
                    }
                    if (!string.IsNullOrEmpty(tuneUpRunTime))
                    {
                        Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath() + @"Velvito-Calmelix\HPActiveSupport\HPSF\Tune-up", true).SetValue("RunTime", tuneUpRunTime);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Replaces HPHASUtil.exe and UninstallHPTCA.exe in the tools folder with the copies next
        /// to this setup. The first failure skips the rest.
        /// </summary>
        private static void updateUninstallFiles()
        {
            try
            {
                string sFile = getAppPath() + "tools\\HPHASUtil.exe";
                removeFile(sFile);
                File.Copy(Application.StartupPath + "\\HPHASUtil.exe", sFile, true);
                sFile = getAppPath() + "tools\\UninstallHPTCA.exe";
                removeFile(sFile);
                File.Copy(Application.StartupPath + "\\UninstallHPTCA.exe", sFile, true);
            }
            catch { }
        }

        /// <summary>
        /// Silently imports HDDDriveOption.reg from the setup folder, then sets the default value
        /// of the drive-menu command key. On 64-bit systems that value is overwritten with the
        /// Program Files (x86) path.
        /// </summary>
        private static void addMenuforHardDriveCheck()
        {
            try
            {
                Process.Start("Regedit.exe", "/S \"" + Application.StartupPath + "\\HDDDriveOption.reg\"");
                string appPath = Environment.GetEnvironmentVariable("programfiles");
                RegistryKey HasReg = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Classes\Drive\Shell\IXVEVO Hard Drive Check\command", true);
                HasReg.SetValue("", appPath + "\\Velvito-Calmelix\\hp hard drive check\\hphdc.exe");
                if (is64BitSystem())
                {
                    appPath = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
                    HasReg.SetValue("", appPath + "\\Velvito-Calmelix\\hp hard drive check\\hphdc.exe");
                }
            }
            catch { }
        }

        private static void addHASRegKeys()
        {
          
        }

        /// <summary>
        /// Writes a new random GUID to tools\asl.txt only when the file does not exist yet, so an
        /// existing ID in that file is kept.
        /// </summary>
        private static void SetAslID()
        {
            try
            {
                string strFile = getAppPath() + "tools\\asl.txt";
                if (!File.Exists(strFile))
                {
                    Guid g = System.Guid.NewGuid();
                    File.WriteAllText(strFile, g.ToString());
                }
            }
            catch {
            }
        }
        /// <summary>
        /// The location from csSettings is used directly as a prefix of the MSI file name, and a
        /// missing file is skipped.
        /// </summary>
        private static void deleteMSI()
        {
            try
            {
                csSettings ISettings = new csSettings();
                string strMSI = ISettings.GetMSIInstallLocation();
                if (File.Exists(strMSI + "IXVEVO Support Assistant.msi"))
                {
                    File.Delete(strMSI + "IXVEVO Support Assistant.msi");
                }
            }
            catch { }
        }
        private static bool isNewer()
        {
            try
            {
                Version verInstalled = new Version(getAppVersion());
                Version verSetup = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                if (verInstalled != null)
                {
                    if (verInstalled == verSetup)
                    {
                        isMaintenance = true;
                    }
                    if (verInstalled > verSetup)
                    {                       
                        return true;
                    }
                }
                return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Reads Path under HPActiveSupport. With no such key, OpenSubKey returns null and the call
        /// throws to the caller.
        /// </summary>
        private static string getAslPath()
        {
            RegistryKey Hp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath()  + @"Velvito-Calmelix\HPActiveSupport");
            object appInstallPath = Hp.GetValue("Path");
            return (string)appInstallPath;
        }

        /// <summary>
        /// Reports a 64-bit OS when windir\syswow64\notepad.exe exists.
        /// </summary>
        private static bool is64BitSystem()
        {
            if (File.Exists(Environment.GetEnvironmentVariable("windir") + @"\syswow64\notepad.exe"))
            {
                return true;
            }
            else//this is 32 bit so this is right path.
            {
                return false;
            }
        }

        private static string getAppVersion()
        {
            try
            {
                RegistryKey Hp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath()  + @"Velvito-Calmelix\HPActiveSupport");
                object appVersion = Hp.GetValue("Version", "0.0.0.0");
                return (string)appVersion;
            }
            catch
            {
                return "0.0.0.0";
            }
        }

        /// <summary>
        /// Reads the HPHC Path value, which the tools-folder paths in this class are built on. It
        /// throws when the key is missing.
        /// </summary>
        private static string getAppPath()
        {
            RegistryKey Hp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath()  + @"Velvito-Calmelix\HPActiveSupport\HPHC");
            object appInstallPath = Hp.GetValue("Path");
            return (string)appInstallPath;
        }

        private static string getHPTCAPath()
        {
            RegistryKey Hp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath()  + @"Velvito-Calmelix\HPActiveSupport");
            object appInstallPath = Hp.GetValue("Path");
            return (string)appInstallPath;
        }

        /// <summary>
        /// Returns "Wow6432Node\" only when the HPActiveSupport key under Wow6432Node exists and
        /// has a Version value. Otherwise, and on any exception, it returns "", so paths use
        /// Software\ directly.
        /// </summary>
        private static string set64BitPath()
        {
            try
            {
                string path = "";
                if (Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Velvito-Calmelix\HPActiveSupport") != null
                    && Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Velvito-Calmelix\HPActiveSupport").GetValue("Version") != null)
                {
                    path = @"Wow6432Node\";
                }
                return path;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Keeps the first ChassisTypes entry of each Win32_SystemEnclosure instance, so the last
        /// instance enumerated wins. Values 3, 4, 6 and 7 write ProductType = Desktop, and any
        /// other value, including 0 when nothing is found, leaves ProductType unchanged. Any
        /// failure is ignored.
        /// </summary>
        private static void setProductType()
        {
            try
            {
                short ChassisType = 0;
                ObjectQuery oquery = new ObjectQuery("Select ChassisTypes from Win32_SystemEnclosure");
                ManagementObjectSearcher oMOS = new ManagementObjectSearcher(oquery);
                ManagementObjectCollection moc = oMOS.Get();
                RegistryKey Hp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath()  + @"Velvito-Calmelix\HPActiveSupport", true);
                foreach (ManagementObject oObject in moc)
                {
                    short[] arrChassisType = oObject.Properties["ChassisTypes"].Value as Int16[];
                    ChassisType = arrChassisType[0];
                }
                oMOS.Dispose();
                moc.Dispose();
                switch (ChassisType)
                {
                    // Desktop
                    case 3:
                    case 4:
                    case 6:
                    case 7:
                        Hp.SetValue("ProductType", "Desktop");
                        break;
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
    
}
