/*
 * Collects post-install helpers that Program calls on an installTasks instance. They create and
 * delete Start menu shortcuts by localized names from the ASLInstallLoc XML resource, clean up
 * InstallShield leftovers, set a SharedDLLs count, register a COM DLL, and store the machine UUID
 * read through WMI. Registry paths are built as Software\, then the Wow6432Node prefix from
 * set64BitPath, then a vendor subkey. Per-app folders come from each subkey's Path value and are
 * used as string prefixes. Most methods catch every exception, so a failing step ends quietly and
 * returns "" or a default where a value is needed.
 */
using System;
using System.Xml;
using Microsoft.Win32;
using System.Diagnostics;
using IWshRuntimeLibrary;
using System.Globalization;
using System.IO;
using System.Management;
using System.Windows.Forms;

namespace installHPTCA
{
    class installTasks
    {
        /// <summary>
        /// Created with each installTasks instance. Supplies the product line that gates shortcuts
        /// and the fallback product GUID for remInstallShieldMess.
        /// </summary>
        csSettings ISettings = new csSettings();

        /// <summary>
        /// Creates Start menu shortcuts under the common Programs\IXVEVO folder for the installed
        /// apps that have a name in the current language. HPHC and HPSI shortcuts are only made on
        /// consumer notebooks. A shortcut is only written when its exe exists at the path stored in
        /// the registry. Any exception ends the whole method quietly, so later shortcuts are
        /// skipped.
        /// </summary>
        internal void createShortCuts()
        {
            try
            {
                string lang = getAslLanguage();
                string strFolder = "";
                // getStartUpPath returns "" on failure. The folder then becomes the relative
                // "\IXVEVO\".
                string strShortCutFolder = getStartUpPath() + "\\IXVEVO\\";
                if (!Directory.Exists(strShortCutFolder))
                {
                    Directory.CreateDirectory(strShortCutFolder);
                }

                //Install shortcut for HPBC
                WshShellClass WshShell = new WshShellClass();
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(Properties.Resources.ASLInstallLoc);
                // Each app node in the resource has one child per language code, and its text is
                // the shortcut name. For example, lang "de-DE" selects the node HPBC/de-DE, and no
                // child for that language means no shortcut.
                XmlNode xNode = xDoc.DocumentElement.SelectSingleNode("HPBC/" + lang);
                if (xNode != null)
                {
                    string strShortcutName = xNode.InnerText;
                    strFolder = getAppPath("HPBC");
                    string strPath = strFolder + "HPBC.exe";
                    if (File.Exists(strPath))
                    {
                        // ",0" points the shortcut at the first icon inside the exe.
                        string strIconPath = strFolder + "HPBC.exe,0";
                        string strLink = strShortCutFolder + strShortcutName + ".lnk";
                        createShortFile(WshShell, strLink, strShortcutName, strPath, strFolder, "", strIconPath);
                    }
                }
                    
                //Install shortcut for HPHC
                if (xDoc.DocumentElement.SelectSingleNode("HPHC/" + lang) != null)
                {
                    if (ISettings.ProductLineWMI == csSettings.ProductLine.ConsumerNotebook)
                    {
                        string strHCShortCutName = xDoc.DocumentElement.SelectSingleNode("HPHC/" + lang).InnerText;
                        string strHCFolder = getAppPath("HPHC");
                        string strHCPath = strHCFolder + "HPHC.exe";
                        if (File.Exists(strHCPath))
                        {
                            string strIconPath = strHCFolder + "HPHC.exe,0";
                            string strHCLink = strShortCutFolder + strHCShortCutName + ".lnk";
                            createShortFile(WshShell, strHCLink, strHCShortCutName, strHCPath, strHCFolder, "", strIconPath);
                        }
                    }
                }

                //Install shortcut for HPSI
                if (xDoc.DocumentElement.SelectSingleNode("HPSI/" + lang) != null)
                {
                    if (ISettings.ProductLineWMI == csSettings.ProductLine.ConsumerNotebook)
                    {
                        string strSIShortCutName = xDoc.DocumentElement.SelectSingleNode("HPSI/" + lang).InnerText;
                        string strSIFolder = getAppPath("HPSI");
                        string strSIPath = strSIFolder + "HPSI.exe";
                        if (File.Exists(strSIPath))
                        {
                            string strIconPath = strSIFolder + "HPSI.exe,0";
                            string strSILink = strShortCutFolder + strSIShortCutName + ".lnk";
                            createShortFile(WshShell, strSILink, strSIShortCutName, strSIPath, strSIFolder, "", strIconPath);
                        }
                    }
                }

                //delete home network import
                if (ISettings.ProductLineWMI == csSettings.ProductLine.ConsumerNotebook && File.Exists(strShortCutFolder + "Wireless Home Network Setup.lnk"))
                {
                    System.IO.File.Delete(strShortCutFolder + "Wireless Home Network Setup.lnk");
                }
                WshShell = null;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Removes the InstallShield uninstall registry entry and the InstallShield Installation
        /// Information folder for a product code. A null or empty code falls back to
        /// ISettings.ProductGuid, and if that is empty too, nothing happens. The product key is
        /// opened read-only only to test that it exists. Its parent is then opened writable for
        /// DeleteSubKey, which throws if the product key has subkeys.
        /// </summary>
        internal void remInstallShieldMess(string strProductCode)
        {
            try
            {
                if (string.IsNullOrEmpty(strProductCode))
                {
                    strProductCode = ISettings.ProductGuid;
                }
                if (!string.IsNullOrEmpty(strProductCode))
                {
                    RegistryKey Hp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + set64BitPath() + "Microsoft\\Windows\\CurrentVersion\\Uninstall\\InstallShield Uninstall Information\\" + strProductCode);
                    if (Hp != null)
                    {
                        Hp.Close();
                        Hp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\" + set64BitPath() + "Microsoft\\Windows\\CurrentVersion\\Uninstall\\" + "InstallShield Uninstall Information", true);
                        Hp.DeleteSubKey(strProductCode);
                        Hp.Close();
                    }
                    // The folder is under Program Files (x86) whenever the Wow6432Node prefix
                    // applies.
                    string strInstall = System.Environment.GetEnvironmentVariable("programfiles");
                    if (set64BitPath() != "")
                    {
                        strInstall = System.Environment.GetEnvironmentVariable("programfiles(x86)");
                    }
                    strInstall = strInstall + "\\Installshield Installation Information\\" + strProductCode;
                    if (Directory.Exists(strInstall))
                    {
                        Directory.Delete(strInstall, true);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Sets the SharedDLLs count for tools\UninstallHPTCA.exe to 2 as a DWORD, overwriting any
        /// existing count. If getToolsPath fails, the value name is just "UninstallHPTCA.exe".
        /// </summary>
        internal void setSharedUninstall()
        {
            try
            {
                RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + set64BitPath() + "Microsoft\\Windows\\CurrentVersion\\SharedDLLs", true);
                rk.SetValue(getToolsPath() + "UninstallHPTCA.exe", 2);
                rk.Close();
            }
            catch { }
        }

        /// <summary>
        /// AddRemoveNames is a semicolon-separated list. Adding a leading ';' lets the first entry
        /// match ";Support;", and Substring(1) drops that added character. For example,
        /// "Support;Games;" becomes ";Support;Games;", then ";Games;", then "Games;". A last entry
        /// with no trailing semicolon, as in "Games;Support", does not match and stays.
        /// </summary>
        internal void removeSupportFromStartMenu()
        {
            try
            {
                RegistryKey rkFileAssociation = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + "Microsoft\\Windows\\CurrentVersion\\Explorer\\FileAssociation", true);
                if (rkFileAssociation != null)
                {
                    string ARNames = (string)rkFileAssociation.GetValue("AddRemoveNames", "");
                    if (!string.IsNullOrEmpty(ARNames))
                    {
                        rkFileAssociation.SetValue("AddRemoveNames", (";" + ARNames).Replace(";Support;", ";").Substring(1));
                    }

                }
            }
            catch { }
        }

        /// <summary>
        /// Runs HPWSDInstall.exe /s from the setup folder hidden and waits for it. A failure to
        /// start is ignored, and the exit code is not read.
        /// </summary>
        internal void installWarrantyExe()
        {
            Process p = new Process();
            p.StartInfo.Arguments = "/s";
            p.StartInfo.FileName = Application.StartupPath + "\\HPWSDInstall.exe";
            p.StartInfo.CreateNoWindow = true;
            p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            try
            {
                p.Start();
                p.WaitForExit();
            }
            catch { }
        }

        /// <summary>
        /// Builds a shortcut through the WSH COM object. Errors are caught here, so one failing
        /// shortcut does not stop createShortCuts from trying the next.
        /// </summary>
        private void createShortFile(WshShellClass WshShell, string strLink, string strDesc, string strExe, string strDir, string strHotKey, string strIcon)
        {
            try
            {
                IWshShortcut MyShortcut = (IWshShortcut)WshShell.CreateShortcut(strLink);
                MyShortcut.TargetPath = strExe;
                MyShortcut.Description = strDesc;
                MyShortcut.WorkingDirectory = strDir;
                MyShortcut.Hotkey = strHotKey;
                MyShortcut.IconLocation = strIcon;
                MyShortcut.Save();
            }
            catch { }
        }

        /// <summary>
        /// Removes the shortcut regardless of product line. A missing Programs path gives the
        /// relative folder "\IXVEVO\".
        /// </summary>
        internal void deleteWHNSetupShortcut()
        {
            try
            {
                string strShortCutFolder = getStartUpPath() + "\\IXVEVO\\";
                string strName = "Wireless Home Network Setup";
                string strLink = strShortCutFolder + strName + ".lnk";
                if (System.IO.File.Exists(strLink))
                {
                    System.IO.File.Delete(strLink);
                }
            }
            catch { }
        }
        /// <summary>
        /// Deletes the shortcut for every localized name listed under HPBC, HPHC, HPSI and HPHNC,
        /// so links made under any UI language are removed. If one of these nodes is missing,
        /// SelectSingleNode returns null, the exception ends the method, and the groups after it
        /// are skipped.
        /// </summary>
        internal void deleteShortCuts()
        {
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.LoadXml(Properties.Resources.ASLInstallLoc);
                string strShortCutFolder = getStartUpPath() + "\\IXVEVO\\";
                foreach (XmlNode item in xDoc.DocumentElement.SelectSingleNode("HPBC").ChildNodes)
                {                    
                    string strName = item.InnerText;
                    string strLink = strShortCutFolder + strName + ".lnk";
                    if (System.IO.File.Exists(strLink))
                    {
                        System.IO.File.Delete(strLink);
                    }
                }

                foreach (XmlNode item in xDoc.DocumentElement.SelectSingleNode("HPHC").ChildNodes)
                {                    
                    string strName = item.InnerText;
                    string strLink = strShortCutFolder + strName + ".lnk";
                    if (System.IO.File.Exists(strLink))
                    {
                        System.IO.File.Delete(strLink);
                    }
                }
                foreach (XmlNode item in xDoc.DocumentElement.SelectSingleNode("HPSI").ChildNodes)
                {                   
                    string strName = item.InnerText;
                    string strLink = strShortCutFolder + strName + ".lnk";
                    if (System.IO.File.Exists(strLink))
                    {
                        System.IO.File.Delete(strLink);
                    }
                }

                foreach (XmlNode item in xDoc.DocumentElement.SelectSingleNode("HPHNC").ChildNodes)
                {
                    
                    string strName = item.InnerText;
                    string strLink = strShortCutFolder + strName + ".lnk";
                    if (System.IO.File.Exists(strLink))
                    {
                        System.IO.File.Delete(strLink);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// Reads the all-users Programs folder from the Explorer Shell Folders key, and returns ""
        /// on any failure.
        /// </summary>
        private string getStartUpPath()
        {
            try
            {
                RegistryKey Hp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
                object appInstallPath = Hp.GetValue("Common Programs");
                Hp.Close();
                return (string)appInstallPath;
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// regsvr32 /s registers the DLL without dialogs, and the method waits for it. The result
        /// of the registration is not checked.
        /// </summary>
        internal void RegisterDll(string dllPath)
        {
            Process proc = new Process();
            proc.StartInfo.FileName = "regsvr32.exe";
            proc.StartInfo.UseShellExecute = false;
            proc.StartInfo.CreateNoWindow = true;
            try
            {
                proc.StartInfo.Arguments = " /s \"" + dllPath + "\"";
                proc.Start();
                proc.WaitForExit();
                proc.Close();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Maps the current UI culture to a resource language code by its first two letters.
        /// Catalan, Galician and Basque give es-ES, and no, nb and nn give nb-NO. pt and zh keep
        /// their listed regions, for example "zh-sg" gives zh-CN and "pt-ao" gives pt-PT. The
        /// invariant culture (""), an unlisted language, or any exception gives en-US.
        /// </summary>
        internal string getAslLanguage()
        {
            try
            {
                CultureInfo c = CultureInfo.CurrentUICulture;
                string s = c.Name.ToLower();
                if (s != "")
                {
                    switch (s.Substring(0, 2))
                    {
                        case "ar":
                            return "ar-SA";
                        case "bg":
                            return "bg-BG";
                        case "ca":
                            return "es-ES";
                        case "gl":
                            return "es-ES";
                        case "eu":
                            return "es-ES";
                        case "pt":
                            {
                                // Compared in lowercase because s was lowered above.
                                if (s == "pt-br")
                                {
                                    return "pt-BR";
                                }
                                else
                                {
                                    return "pt-PT";
                                }
                            }
                        case "cs":
                            return "cs-CZ";
                        case "da":
                            return "da-DK";
                        case "et":
                            return "et-EE";
                        case "nl":
                            return "nl-NL";
                        case "en":
                            {
                                return "en-US";
                            }
                        case "fi":
                            return "fi-FI";
                        case "fr":
                            return "fr-FR";
                        case "de":
                            return "de-DE";
                        case "el":
                            return "el-GR";
                        case "he":
                            return "he-IL";
                        case "hu":
                            return "hu-HU";
                        case "it":
                            return "it-IT";
                        case "ja":
                            return "ja-JP";
                        case "ko":
                            return "ko-KR";
                        case "lt":
                            return "lt-LT";
                        case "lv":
                            return "lv-LV";
                        case "nb":
                            return "nb-NO";
                        case "no":
                            return "nb-NO";
                        case "nn":
                            return "nb-NO";
                        case "pl":
                            return "pl-PL";
                        case "ro":
                            return "ro-RO";
                        case "ru":
                            return "ru-RU";
                        case "sk":
                            return "sk-SK";
                        case "sl":
                            return "sl-SI";
                        case "sr":
                            return "sr-BA";
                        case "zh":
                            {

                                if (s == "zh-cn")
                                {
                                    return "zh-CN";
                                }
                                else if (s == "zh-tw")
                                {
                                    return "zh-TW";
                                }
                                else if (s == "zh-hk")
                                {
                                    return "zh-HK";
                                }
                                else
                                {
                                    return "zh-CN";
                                }
                            }
                        case "es":
                            return "es-ES";
                        case "sv":
                            return "sv-SE";
                        case "th":
                            return "th-TH";
                        case "tr":
                            return "tr-TR";
                        case "uk":
                            return "uk-UA";
                        default:
                            return "en-US";
                    }
                }
                else
                {
                    return "en-US";
                }
            }
            catch
            {
                return "en-US";
            }
        }

        /// <summary>
        /// Returns the Path value of HPActiveSupport\&lt;strApp&gt;, or "" when the key is missing.
        /// A key without a Path value returns null, which concatenates as an empty string.
        /// </summary>
        private string getAppPath(string strApp)
        {
            try
            {
                RegistryKey Hp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath() + "Velvito-Calmelix\\HPActiveSupport\\" + strApp);
                object appInstallPath = Hp.GetValue("Path");
                Hp.Close();
                return (string)appInstallPath;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Appends "Tools\" to the HPHC Path value, and returns "" when the key is missing.
        /// </summary>
        private string getToolsPath()
        {
            try
            {
                RegistryKey Hp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath() + "Velvito-Calmelix\\HPActiveSupport\\HPHC");
                object appInstallPath = Hp.GetValue("Path");
                return (string)appInstallPath + "Tools\\";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Has no exception handling, so a missing ActiveCheck key throws to the caller.
        /// CreateTaskForGAFix catches that.
        /// </summary>
        internal string getActiveCheckPath()
        {
            RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath() + @"Velvito-Calmelix\CPSS\ActiveCheck");
            return (string)key.GetValue("Path");
        }

        /// <summary>
        /// Returns the Wow6432Node prefix to insert after "Software\" in every path this class
        /// builds. For example, a 64-bit machine gives
        /// "Software\Wow6432Node\Velvito-Calmelix\HPActiveSupport\HPHC". It returns "" on 32-bit systems or
        /// on any exception.
        /// </summary>
        private static string set64BitPath()
        {
            try
            {
                string path = "";
                if (is64BitSystem())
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
        /// Reports a 64-bit OS when the 32-bit system folder copy of notepad exists under windir.
        /// This differs from the registry-based set64BitPath in Program, so the two can disagree
        /// about Wow6432Node.
        /// </summary>
        internal static bool is64BitSystem()
        {
            if (File.Exists(Environment.GetEnvironmentVariable("windir") + @"\syswow64\notepad.exe"))
            {
                return true;
            }
            else //this is 32 bit so this is right path.
            {
                return false;
            }
        }

        /// <summary>
        /// Stores the WMI product UUID as the string value UUID under System Properties, creating
        /// the key if needed. When getUUID finds no instance, an empty string is written.
        /// </summary>
        internal void setUUID()
        {
            try
            {
                string strUUIDValue = getUUID();
                // CreateSubKey opens the key if it already exists. The returned key is closed and
                // the key reopened with write access below.
                RegistryKey Hp = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("Software\\" + set64BitPath() + "Velvito-Calmelix\\System Properties");
                if (Hp == null)
                {
                    Hp = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("Software\\" + set64BitPath() + "Velvito-Calmelix\\System Properties");
                }
                Hp.Close();
                Hp = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath() + "Velvito-Calmelix\\System Properties", true);
                Hp.SetValue("UUID", strUUIDValue);
                Hp.Close();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Copies HPSAObjUtil.exe into the ActiveCheck product_line folder, overwriting any
        /// existing copy, then starts it hidden without waiting. Any failure, including a missing
        /// ActiveCheck key, skips the rest.
        /// </summary>
        internal void CreateTaskForGAFix()
        {
            try
            {
                File.Copy(Application.StartupPath + "\\HPSAObjUtil.exe",getActiveCheckPath() + "product_line\\HPSAObjUtil.exe",true);
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.FileName = getActiveCheckPath() + "product_line\\HPSAObjUtil.exe";
                psi.WindowStyle = ProcessWindowStyle.Hidden;
                psi.CreateNoWindow = true;
                Process.Start(psi);
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// Runs the query in root\&lt;nSpace&gt; on the local machine and returns null on failure.
        /// getUUID's foreach over null then throws into its own catch.
        /// </summary>
        private ManagementObjectCollection wmiCall(string nSpace, string query)
        {
            try
            {
                ManagementScope scope = new ManagementScope("\\\\localhost\\root\\" + nSpace);
                ObjectQuery objQuery = new ObjectQuery(query);
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, objQuery);
                ManagementObjectCollection queryCollection = searcher.Get();
                return queryCollection;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Keeps the UUID of the last Win32_ComputerSystemProduct instance enumerated, and returns
        /// "" when there is none or the query fails.
        /// </summary>
        private string getUUID()
        {
            string strUUIDValue = "";
            try
            {
                ManagementObjectCollection queryCollection = wmiCall("cimv2", "Select * from Win32_ComputerSystemProduct");
                foreach (ManagementObject oReturn in queryCollection)
                {
                    strUUIDValue = oReturn["UUID"].ToString();
                }
            }
            catch
            {
            }
            return strUUIDValue;
        }
    }
}
