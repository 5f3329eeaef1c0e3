/*
 * Removes leftovers of the suite during uninstall: the Start-menu shortcuts named in the embedded
 * XML resource ASLInstallLoc, and the health-check scheduler's startup value. deleteShortCuts
 * takes the all-users Programs folder from getStartUpPath and deletes each listed .lnk inside one
 * fixed subfolder of it. deleteRunKeys clears the scheduler value from both the native and the
 * Wow6432Node Run keys. Both methods catch every exception, and only deleteShortCuts reports the
 * outcome, as 0 or 1.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using System.Windows.Forms;

namespace UninstallHPTCA
{
    /// <summary>
    /// ASL removal class
    /// </summary>
    static class removeASL
    {
        /// <summary>
        /// Deletes shortcuts from start programs folder
        /// </summary>
        internal static int deleteShortCuts()
        {
            try
            {
                XmlDocument document;
                document = new XmlDocument();
                document.LoadXml(Properties.Resources.ASLInstallLoc);
                // If getStartUpPath yields "" or null, the concatenation still succeeds and gives
                // a path rooted at the current drive. For a program name X the shortcut path is
                // the Programs folder, then the subfolder, then "X.lnk".
                string strStartPrograms = getStartUpPath() + "\\IXVEVO"+"\\";
                // The groups HPBC, HPHC, HPSI and HPHNC are handled in this order. If one is
                // absent from the resource, SelectSingleNode gives null and the exception ends the
                // method with 1. Shortcuts of the later groups are then left in place.
                foreach (XmlNode node in document.DocumentElement.SelectSingleNode("HPBC").ChildNodes)
                {
                    string strProgName = node.InnerText;
                    string strShortCutPath = strStartPrograms + strProgName + ".lnk";
                    // A shortcut that is already gone is skipped, not counted as a failure.
                    if(File.Exists(strShortCutPath))
                    {                        
                        File.Delete(strShortCutPath);
                    }
                }
                foreach (XmlNode node in document.DocumentElement.SelectSingleNode("HPHC").ChildNodes)
                {
                    string strProgName = node.InnerText;
                    string strShortCutPath = strStartPrograms + strProgName + ".lnk";
                    if (File.Exists(strShortCutPath))
                    {
                        File.Delete(strShortCutPath);
                    }
                }
                foreach (XmlNode node in document.DocumentElement.SelectSingleNode("HPSI").ChildNodes)
                {
                    string strProgName = node.InnerText;
                    string strShortCutPath = strStartPrograms + strProgName + ".lnk";
                    if (File.Exists(strShortCutPath))
                    {
                        File.Delete(strShortCutPath);
                    }
                }
                foreach (XmlNode node in document.DocumentElement.SelectSingleNode("HPHNC").ChildNodes)
                {
                    string strProgName = node.InnerText;
                    string strShortCutPath = strStartPrograms + strProgName + ".lnk";
                    if (File.Exists(strShortCutPath))
                    {
                        File.Delete(strShortCutPath);
                    }
                }
                // 0 means every group was read; any exception on the way gives 1 instead.
                return 0;
            }
            catch
            {
                return 1;
            }
        }

        /// <summary>
        /// Returns start programs path
        /// </summary>
        private static string getStartUpPath()
        {
            try
            {
                // A missing key leaves rk null, so GetValue throws and the caller gets "". A
                // missing value makes the cast return null instead.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Shell Folders");
                object o = rk.GetValue("Common Programs");
                return (string)o;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Deletes the IXVEVO Health Check Scheduler run keys
        /// </summary>       
        internal static void deleteRunKeys()
        {
            try
            {
                RegistryKey rkRun = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true);
                // Checked first because DeleteValue throws when the value does not exist. That
                // exception would also skip the Wow6432Node key below.
                if (rkRun.GetValue("IXVEVO Health Check Scheduler", null) != null)
                {
                    rkRun.DeleteValue("IXVEVO Health Check Scheduler");
                }
                rkRun.Close();
                // The same Run key in the 32-bit registry view, handled after the native one. Its
                // absence therefore cannot stop the native deletion above.
                RegistryKey rkRunx64 = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run", true);
                if (rkRunx64.GetValue("IXVEVO Health Check Scheduler", null) != null)
                {
                    rkRunx64.DeleteValue("IXVEVO Health Check Scheduler");
                }
                rkRunx64.Close();
            }
            catch (Exception e) { }   
        }
    }
}
