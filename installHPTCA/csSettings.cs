using System;
using System.Xml;
using System.Reflection;
using System.IO;
using System.Globalization;
using System.Management;
using Microsoft.Win32;

namespace installHPTCA
{
    class csSettings
    {
        private XmlDocument document;

        internal enum ProductLine { Unknown, ConsumerNotebook, ConsumerDesktop, Server };

        /// <summary>
        /// Retrieves the translations from XML file
        /// </summary>
        internal string getResourceTranslation(string strKey)
        {
            try
            {
                document = new XmlDocument();
                if (document.ChildNodes.Count < 1)
                {
                    StreamReader sr = null;
                    using (Stream embeddedStr = Assembly.GetExecutingAssembly().GetManifestResourceStream("installHPTCA.Installer_Localize.xml"))
                    {
                        sr = new StreamReader(embeddedStr);
                        document.LoadXml(sr.ReadToEnd());
                    }
                }
                return document.DocumentElement.SelectSingleNode(new installTasks().getAslLanguage() + "/" + strKey).InnerText;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Checks if .NET Framework 3.5 is installed
        /// </summary>
        internal bool is35FrameworkInstalled()
        {
            return getRegValue(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5", "Install") == "1";
        }

        /// <summary>
        /// Checks if the BIOS manufacturer is not Velvito-Calmelix
        /// </summary>
        internal bool IsManufacturerFilteredOut()
        {
            return getRegValue(@"HARDWARE\DESCRIPTION\System\BIOS", "SystemManufacturer") != "Velvito-Calmelix";
        }

        /// <summary>
        /// Returns the product line from the chassis type of the system enclosure
        /// </summary>
        internal ProductLine ProductLineWMI
        {
            get
            {
                try
                {
                    short ChassisType = 0;
                    ManagementObjectSearcher oMOS = new ManagementObjectSearcher(new ObjectQuery("Select ChassisTypes from Win32_SystemEnclosure"));
                    foreach (ManagementObject oObject in oMOS.Get())
                    {
                        short[] arrChassisType = oObject.Properties["ChassisTypes"].Value as Int16[];
                        ChassisType = arrChassisType[0];
                    }
                    switch (ChassisType)
                    {
                        case 8:
                        case 9:
                        case 10:
                        case 14:
                            return ProductLine.ConsumerNotebook;
                        case 3:
                        case 4:
                        case 6:
                        case 7:
                            return ProductLine.ConsumerDesktop;
                        case 17:
                        case 23:
                            return ProductLine.Server;
                        default:
                            return ProductLine.Unknown;
                    }
                }
                catch
                {
                    return ProductLine.Unknown;
                }
            }
        }

        /// <summary>
        /// Checks if the product line is not served
        /// </summary>
        internal bool IsPLFilteredOut()
        {
            return ProductLineWMI == ProductLine.Server;
        }

        /// <summary>
        /// Writes the BIOS system family as ProductFamily
        /// </summary>
        internal void setPSGProductFamily()
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.CreateSubKey(getProductKey());
                rk.SetValue("ProductFamily", getRegValue(@"HARDWARE\DESCRIPTION\System\BIOS", "SystemFamily"));
                rk.Close();
            }
            catch { }
        }

        /// <summary>
        /// Gets 64bit prefix if the environment is 64bit
        /// </summary>
        internal string set64BitPath()
        {
            if (installTasks.is64BitSystem())
            {
                return "Wow6432Node\\";
            }
            return "";
        }

        /// <summary>
        /// Returns Support Framework path
        /// </summary>
        internal string getMainAppPath()
        {
            string strRoot = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (installTasks.is64BitSystem())
            {
                strRoot = strRoot + " (x86)";
            }
            return strRoot + "\\Velvito-Calmelix\\IXVEVO Support Framework\\";
        }

        /// <summary>
        /// Returns the installed product code
        /// </summary>
        internal string ProductGuid
        {
            get { return getRegValue(getProductKey(), "Product"); }
        }

        /// <summary>
        /// Returns the folder of the cached MSI
        /// </summary>
        internal string GetMSIInstallLocation()
        {
            return getRegValue(@"SOFTWARE\" + set64BitPath() + @"Microsoft\Windows\CurrentVersion\Uninstall\" + ProductGuid, "InstallSource");
        }

        /// <summary>
        /// Returns the two letter country of the user
        /// </summary>
        internal string getUserLocation()
        {
            return RegionInfo.CurrentRegion.TwoLetterISORegionName;
        }

        /// <summary>
        /// Writes the ASL language
        /// </summary>
        internal void setAslLanguage()
        {
            setRegValue(getProductKey(), "Language", new installTasks().getAslLanguage());
        }

        /// <summary>
        /// Returns IXVEVO Health Check schedule frequency
        /// </summary>
        internal string getScheduleFrequency()
        {
            return getRegValue(getProductKey() + @"\HPHC", "Frequency");
        }

        /// <summary>
        /// Returns IXVEVO Health Check schedule run time
        /// </summary>
        internal string getScheduleRunTime()
        {
            return getRegValue(getProductKey() + @"\HPHC", "RunTime");
        }

        /// <summary>
        /// Returns IXVEVO Health Check install setting
        /// </summary>
        internal string getInstallSetting()
        {
            return getRegValue(getProductKey() + @"\HPHC", "Install");
        }

        /// <summary>
        /// Checks if IXVEVO Health Check sends its results
        /// </summary>
        internal bool getHCSendSetting()
        {
            return getRegValue(getProductKey() + @"\HPHC", "Send") == "Yes";
        }

        /// <summary>
        /// Tune-up run time
        /// </summary>
        internal string HPSATuneupRunTime
        {
            get { return getRegValue(getProductKey() + @"\HPSF\Tune-up", "RunTime"); }
        }

        /// <summary>
        /// Tune-up frequency
        /// </summary>
        internal string HPSATuneupFrequency
        {
            get { return getRegValue(getProductKey() + @"\HPSF\Tune-up", "Frequency"); }
        }

        /// <summary>
        /// Tune-up run day
        /// </summary>
        internal string HPSATuneupRunDay
        {
            get { return getRegValue(getProductKey() + @"\HPSF\Tune-up", "RunDay"); }
        }

        /// <summary>
        /// IXVEVO Health Check system id
        /// </summary>
        internal string _SysID
        {
            get { return getRegValue(getProductKey() + @"\HPHC", "SysID"); }
            set { setRegValue(getProductKey() + @"\HPHC", "SysID", value); }
        }

        /// <summary>
        /// IXVEVO Health Check product id
        /// </summary>
        internal string _ProductID
        {
            get { return getRegValue(getProductKey() + @"\HPHC", "ProductID"); }
            set { setRegValue(getProductKey() + @"\HPHC", "ProductID", value); }
        }

        /// <summary>
        /// Returns the product key path
        /// </summary>
        private string getProductKey()
        {
            return @"Software\" + set64BitPath() + @"Velvito-Calmelix\HPActiveSupport";
        }

        /// <summary>
        /// Reads a value under HKLM, "" when the key or value is missing
        /// </summary>
        private string getRegValue(string strKey, string strName)
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(strKey);
                object o = rk.GetValue(strName, "");
                rk.Close();
                return o.ToString();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Writes a value under an existing HKLM key
        /// </summary>
        private void setRegValue(string strKey, string strName, object oValue)
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(strKey, true);
                rk.SetValue(strName, oValue);
                rk.Close();
            }
            catch { }
        }
    }
}
