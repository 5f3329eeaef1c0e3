using System;
using Microsoft.Win32;

namespace installHPTCA
{
    /// <summary>
    /// ASL removal class
    /// </summary>
    static class csRemASL
    {
        /// <summary>
        /// Deletes the ASL shortcuts and the IXVEVO Health Check Scheduler run keys
        /// </summary>
        internal static void removeASL()
        {
            installTasks IT = new installTasks();
            IT.deleteShortCuts();
            deleteRunKey(@"Software\Microsoft\Windows\CurrentVersion\Run");
            deleteRunKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run");
        }

        /// <summary>
        /// Deletes the IXVEVO Health Check Scheduler value of a run key
        /// </summary>
        private static void deleteRunKey(string strKey)
        {
            try
            {
                RegistryKey rkrunOnce = Registry.LocalMachine.OpenSubKey(strKey, true);
                if (rkrunOnce.GetValue("IXVEVO Health Check Scheduler", null) != null)
                {
                    rkrunOnce.DeleteValue("IXVEVO Health Check Scheduler");
                }
                rkrunOnce.Close();
            }
            catch (Exception e) { }
        }
    }
}
