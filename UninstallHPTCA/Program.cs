using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Text;

namespace UninstallHPTCA
{
    class Program
    {
        /// <summary>
        /// Set from Tasks.getProductGuid when the type is initialised. A second argument after
        /// /silent replaces it, and the upgrade branch resets it from getProductGuid, so on an
        /// upgrade a code passed on the command line is ignored.
        /// </summary>
        static string strProductCode = Tasks.getProductGuid();
        [STAThread]
        static void Main(string[] args)
        {
            try
            {
                bool bIsSilent = false;
                bool bIsUpgrade = false;
                // The comparisons are case-sensitive and only the first argument is tested, so
                // "/SILENT" or a mode given second falls through to a normal interactive
                // uninstall.
                if (args != null && args.Length > 0)
                {
                    if (args[0] == "/silent")
                    {
                        bIsSilent = true;
                        if (args.Length > 1)
                        {
                            strProductCode = args[1];
                        }

                    }
                    else if (args[0] == "/Services")
                    {
                        // /Services mode stops the two services and writes temp.bat without
                        // running it; no product data is removed in this mode.
                        stopService("TrustedInstaller");
                        stopService("IXVEVO Health Check Service");

                        StringBuilder strB = new StringBuilder();
                        // The xcopy flags /y and /r overwrite existing and read-only copies in
                        // %temp% without prompting, and /d copies only when the source is newer.
                        strB.AppendLine("xcopy \"" + Tasks.getHCPath() + "tools\\UninstallHPTCA.exe\" \""
                            + System.Environment.GetEnvironmentVariable("temp") + "\\\" /r /y /d /s");
                        strB.AppendLine("xcopy \"" + Tasks.getMainAppPath() + "Resources\\Resource.exe\" \""
                            + System.Environment.GetEnvironmentVariable("temp") + "\\\" /r /y /d /s");
                        File.WriteAllText(System.Environment.GetEnvironmentVariable("temp") + "\\temp.bat", strB.ToString());
                        return;
                    }
                }

                // Only the marker's existence matters; its content is never read. installHPTCA
                // deletes it again in its finally block.
                if (File.Exists(Environment.GetEnvironmentVariable("temp") + "\\upgrade.txt"))
                {
                    strProductCode = Tasks.getProductGuid();
                    bIsUpgrade = true;
                }

                // Silent plus upgrade ends here with the default exit code 0 and nothing removed.
                if (bIsUpgrade)
                {
                    if (bIsSilent)
                    {
                        return;
                    }
                }

                Console.WriteLine("Uninstalling IXVEVO Support Assistant");
                // Runs before any files are removed; an empty product code makes it do nothing.
                remInstallShieldMess(strProductCode);

                //copy HPHASUtil.exe to temp folder, or remove a copy that this run did not make
                if (!bIsUpgrade && File.Exists(Tasks.getHCPath() + "tools\\HPHASUtil.exe"))
                {
                    File.Copy(Tasks.getHCPath() + "tools\\HPHASUtil.exe", System.Environment.GetEnvironmentVariable("temp") + "\\HPHASUtil.exe", true);
                }
                else if (!bIsUpgrade)
                {
                    File.Delete(System.Environment.GetEnvironmentVariable("temp") + "\\HPHASUtil.exe");
                }
                remService();
                Tasks.uninstallResources();
                removeSupportFiles(bIsUpgrade);
                // removeHPSA asks Tasks.getProductGuid again rather than using strProductCode.
                if (!bIsSilent)
                {
                    Tasks.remOtherMSI();
                    removeHPSA();
                }
                removeWindowsTask();
                deleteRegKeys();
                removeASL.deleteRunKeys();
                removeASL.deleteShortCuts();
                // Upgrades leave the update scheduler values as they are.
                if (!bIsUpgrade)
                {
                    enableHPUScheduler();
                }
                // Application.Run blocks until the PostInstall form closes, so the program folders
                // are removed only after it is dismissed.
                if (!bIsUpgrade && string.IsNullOrEmpty(Tasks.getProductCode()))
                {
                    Application.Run(new PostInstall(false));
                }
                // Called without a local try, so an exception from Tasks.deleteFiles reaches
                // Main's catch and sets exit code 1.
                removeAppsDirs();
            }
            catch (Exception e)
            {
                // Only failures from calls Main does not guard itself, such as File.Copy or the
                // Tasks methods, reach this catch.
                Console.WriteLine(e.Message);
                Environment.ExitCode = 1;
            }
        }

        /// <summary>
        /// Uninstalls the product returned by Tasks.getProductGuid; Main calls this only in
        /// interactive runs.
        /// </summary>
        private static void removeHPSA()
        {
            Tasks.remProduct(Tasks.getProductGuid());
        }

        /// <summary>
        /// Stops the health-check service, then unregisters hphc_service.exe with installutil /u.
        /// Neither exit code is checked, and any exception, such as a missing installutil.exe, is
        /// swallowed, so Main always continues.
        /// </summary>
        private static void remService()
        {
            try
            {
                Process p = new Process();
                ProcessStartInfo pi = new ProcessStartInfo();
                pi.FileName = System.Environment.GetFolderPath(Environment.SpecialFolder.System)+"\\net.exe";
                pi.Arguments = "stop \"IXVEVO Health Check Service\"";
                pi.WindowStyle = ProcessWindowStyle.Hidden;
                pi.CreateNoWindow = true;
                p.StartInfo = pi;
                p.Start();
                p.WaitForExit();

                // The framework folder is fixed to v2.0.50727 under the 32-bit Framework directory
                // in windir.
                string winDir = System.Environment.GetEnvironmentVariable("windir");
                string NETREG = winDir + "\\Microsoft.NET\\Framework\\v2.0.50727";
                Process p11 = new Process();
                ProcessStartInfo pi11 = new ProcessStartInfo();
                pi11.FileName = NETREG + "\\installutil.exe";
                pi11.Arguments = "/u \"" + Tasks.getHCPath() + "hphc_service.exe\"";
                pi11.WindowStyle = ProcessWindowStyle.Hidden;
                pi11.CreateNoWindow = true;
                p11.StartInfo = pi11;
                p11.Start();
                p11.WaitForExit();
            }
            catch(Exception ec) { }
        }

        /// <summary>
        /// The three deletes share one try. DeleteSubKey throws when a key is missing or still has
        /// subkeys, so the first such failure leaves the later keys in place; removeAppsDirs later
        /// deletes the whole HPActiveSupport tree.
        /// </summary>
        private static void deleteRegKeys()
        {
            try
            {
                Registry.LocalMachine.DeleteSubKey(@"Software\" + Tasks.set64BitPath() + @"Velvito-Calmelix\HPActiveSupport\HPSF\Tune-up");
                Registry.LocalMachine.DeleteSubKey(@"Software\" + Tasks.set64BitPath() + @"Velvito-Calmelix\HPActiveSupport\HPHC");
                Registry.LocalMachine.DeleteSubKey(@"Software\" + Tasks.set64BitPath() + @"Velvito-Calmelix\HPActiveSupport\HPBC");

            }
            catch (Exception ex) { }
        }

        /// <summary>
        /// Removes the InstallShield uninstall registry entry and the Installshield Installation
        /// Information folder for the given code. An empty code does nothing; a null code throws on
        /// Length, which is swallowed along with every other error.
        /// </summary>
        private static void remInstallShieldMess(string strProductCode)
        {
            try
            {
                if (strProductCode.Length > 0)
                {
                    // Opened read-only only to test existence; the parent is then reopened
                    // writable because DeleteSubKey needs write access to the parent key.
                    RegistryKey rkIS = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + Tasks.set64BitPath() + @"Microsoft\Windows\CurrentVersion\Uninstall\InstallShield Uninstall Information\" + strProductCode);
                    if (rkIS != null)
                    {
                        rkIS.Close();
                        rkIS = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + Tasks.set64BitPath() + @"Microsoft\Windows\CurrentVersion\Uninstall\InstallShield Uninstall Information", true);
                        rkIS.DeleteSubKey(strProductCode);
                        rkIS.Close();
                    }
                    string strInstallShield = System.Environment.GetEnvironmentVariable("programfiles");
                    // Uses the x86 Program Files whenever Tasks.set64BitPath returns a non-empty
                    // prefix, matching the registry view used above.
                    if (Tasks.set64BitPath() != "")
                    {
                        strInstallShield = System.Environment.GetEnvironmentVariable("programfiles(x86)");
                    }
                    strInstallShield += @"\Installshield Installation Information\" + strProductCode;
                    if (Directory.Exists(strInstallShield))
                    {
                        Directory.Delete(strInstallShield, true);
                    }
                }
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// On an upgrade, the Reg folder under local app data and the Support Framework folder
        /// under ProgramData are kept: their entries become null and the loop skips them. Errors
        /// are printed and swallowed, so Main continues.
        /// </summary>
        private static void removeSupportFiles(bool bIsUpgrade)
        {
            try
            {
                string strRoot = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                string strPDS = System.Environment.GetEnvironmentVariable("programdata");
                string strLocalData = System.Environment.GetEnvironmentVariable("localAppdata");
                // On a 64-bit system, " (x86)" is appended to the ProgramFiles path.
                if (Tasks.is64BitSystem())
                {
                    strRoot = strRoot + " (x86)";
                }
                // Calls with two arguments pass a file pattern; the loop below uses the
                // one-argument form on whole folders.
                Tasks.deleteFiles(strRoot + @"\Velvito-Calmelix\IXVEVO System Information", @"*.xml");
                Tasks.deleteFiles(strRoot + @"\Velvito-Calmelix\IXVEVO Active Support\HPDOM", @"*.xml");
                Tasks.deleteFiles(strRoot + @"\Velvito-Calmelix\IXVEVO Support Framework\HPDOM", @"*.xml");
                Tasks.deleteFiles(strRoot + @"\Velvito-Calmelix\IXVEVO Health Check\ActiveCheck\\resources", @"*");
                Tasks.deleteFiles(strRoot + @"\Velvito-Calmelix\IXVEVO Health Check\ActiveCheck", @"runAssetAgent.wsf");
                Tasks.deleteFiles(strRoot + @"\Velvito-Calmelix\IXVEVO Health Check\HPAsset", @"SIAssetExt.exe");

                string[] sPaths = {strRoot + @"\Velvito-Calmelix\IXVEVO Active Support",
                                      strPDS + @"\Velvito-Calmelix\IXVEVO Active Support",
                                      (bIsUpgrade) ? null : strLocalData + @"\Velvito-Calmelix\IXVEVO Support Framework\Reg",
                                      (bIsUpgrade) ? null : strPDS + @"\Velvito-Calmelix\IXVEVO Support Framework",
                                      strLocalData + @"\Velvito-Calmelix\IXVEVO Support Framework\Resources",
                                      strRoot + @"\Velvito-Calmelix\IXVEVO Health Check\guid"};

                foreach (string sPath in sPaths)
                {
                    if (sPath != null)
                    {
                        Tasks.deleteFiles(sPath);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Final step of Main: removes the five program folders under the same (x86)-adjusted root
        /// as removeSupportFiles, then the whole HPActiveSupport registry tree, ignoring errors
        /// from the tree deletion.
        /// </summary>
        private static void removeAppsDirs()
        {
            string strRoot = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (Tasks.is64BitSystem())
            {
                strRoot = strRoot + " (x86)";
            }
            string[] sPaths = { strRoot + @"\Velvito-Calmelix\IXVEVO Health Check",
                                      strRoot + @"\Velvito-Calmelix\IXVEVO Active Support",
                                      strRoot + @"\Velvito-Calmelix\IXVEVO System Information",
                                      strRoot + @"\Velvito-Calmelix\IXVEVO Battery Check",
                                      strRoot + @"\Velvito-Calmelix\IXVEVO Support Framework"};
            foreach (string sPath in sPaths)
            {
                Tasks.deleteFiles(sPath);
            }
            try
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\" + Tasks.set64BitPath() + @"Velvito-Calmelix\HPActiveSupport");
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Used only by /Services mode. net.exe fails for a stopped or unknown service, and its
        /// exit code is never read.
        /// </summary>
        private static void stopService(string strName)
        {
            try
            {
                Process p = new Process();
                ProcessStartInfo pi = new ProcessStartInfo();
                pi.FileName = System.Environment.GetFolderPath(Environment.SpecialFolder.System) + "\\net.exe";
                pi.Arguments = "stop \"" + strName + "\"";
                pi.WindowStyle = ProcessWindowStyle.Hidden;
                pi.CreateNoWindow = true;
                p.StartInfo = pi;
                p.Start();
                p.WaitForExit();
            }
            catch (Exception ec) { }        
        }

        /// <summary>
        /// Deletes each task with schtasks /F, which skips the confirmation prompt. A missing task
        /// only makes schtasks fail, and that is not checked. Returns 1 only if starting a process
        /// throws, which also stops the remaining deletions; Main ignores the result.
        /// </summary>
        private static int removeWindowsTask()
        {
            int iRemoveWinTaskReturn;
            try
            {
                // The two folder entries come last, after the tasks inside them.
                string[] sTaskNameStr = { 
                                            "\\Velvito-Calmelix\\IXVEVO Assistant\\PC Tuneup",
                                            "\\Velvito-Calmelix\\IXVEVO Assistant\\PC Health Analysis",
                                            "\\Velvito-Calmelix\\IXVEVO Assistant\\IXVEVO SoftPaq Installer",
                                            "\\Velvito-Calmelix\\IXVEVO Assistant\\IXVEVO Assistant Restart",
                                            "\\Velvito-Calmelix\\IXVEVO Assistant\\First Boot",
                                            "\\Velvito-Calmelix\\IXVEVO Assistant\\IXVEVO Total Care Tune-Up",

                                            "\\Velvito-Calmelix\\IXVEVO Support Assistant\\PC Tuneup",
                                            "\\Velvito-Calmelix\\IXVEVO Support Assistant\\PC Health Analysis",
                                            "\\Velvito-Calmelix\\IXVEVO Support Assistant\\IXVEVO SoftPaq Installer",
                                            "\\Velvito-Calmelix\\IXVEVO Support Assistant\\IXVEVO Assistant Restart",
                                            "\\Velvito-Calmelix\\IXVEVO Support Assistant\\First Boot",
                                            "\\Velvito-Calmelix\\IXVEVO Support Assistant\\IXVEVO Total Care Tune-Up",
                                            "\\Velvito-Calmelix\\IXVEVO Support Assistant\\GetAssistance Maintenance Events",

                                            "\\Velvito-Calmelix\\IXVEVO Assistant",
                                            "\\Velvito-Calmelix\\IXVEVO Support Assistant"
                                        };


                foreach (string sTaskName in sTaskNameStr)
                {
                    Process p = new Process();
                    ProcessStartInfo pi = new ProcessStartInfo();
                    string winDir = System.Environment.GetEnvironmentVariable("windir");
                    pi.FileName = winDir + "\\system32\\schtasks.exe";
                    pi.Arguments = "/Delete /TN \"" + sTaskName + "\" /F";
                    pi.WindowStyle = ProcessWindowStyle.Hidden;
                    pi.CreateNoWindow = true;
                    p.StartInfo = pi;
                    p.Start();
                    p.WaitForExit();
                }
                iRemoveWinTaskReturn = 0;
            }
            catch (Exception ex)
            {
                iRemoveWinTaskReturn = 1;
            }
            return iRemoveWinTaskReturn;
        }

        /// <summary>
        /// Writes never=0, NDays=7 and Notify=0 only when the update key already exists; SetValue
        /// stores these ints as REG_DWORD. A missing key does nothing, and other errors are
        /// swallowed.
        /// </summary>
        private static void enableHPUScheduler()
        {
            try
            {
                RegistryKey rkasg = Registry.LocalMachine.OpenSubKey(@"Software\" + Tasks.set64BitPath() + @"Velvito-Calmelix\IXVEVO Software Update", true);
                if (rkasg != null)
                {
                    rkasg.SetValue("never", 0);
                    rkasg.SetValue("NDays", 7);
                    rkasg.SetValue("Notify", 0);
                }
            }
            catch (Exception ex)
            {
            }
        }
    }
}
