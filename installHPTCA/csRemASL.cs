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
                RegistryKey rkRun = Registry.LocalMachine.OpenSubKey(strKey, true);
                if (rkRun.GetValue("IXVEVO Health Check Scheduler", null) != null)
                {
                    rkRun.DeleteValue("IXVEVO Health Check Scheduler");
                }
                rkRun.Close();
            }
            catch (Exception e) { }
        }
    }
}
