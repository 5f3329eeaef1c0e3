/*
 * Static helpers for the uninstall. They detect 64-bit Windows from the WOW64 system folder and
 * use that result to build install paths and a registry prefix. They also read a product code from
 * the registry with a built-in fallback, remove MSI products through msiexec, delete folders or
 * matching files, and run a resource uninstaller. Finally, they map the current UI culture to the
 * language element name used by csSettings. Almost every method catches all exceptions and returns
 * an empty string, false or a default instead, so callers never see a failure.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace UninstallHPTCA
{
    /// <summary>
    /// Supplementary tasks 
    /// </summary>
    static class Tasks
    {
        /// <summary>
        /// Checks if its 64 bit system
        /// </summary>
        internal static bool is64BitSystem()
        {
            // A 32-bit Windows has no syswow64 folder, so finding a file there is taken to mean a
            // 64-bit OS. set64BitPath, getHCPath and getMainAppPath all rely on this result.
            if (File.Exists(Environment.GetEnvironmentVariable("windir") + @"\syswow64\notepad.exe"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns product code
        /// </summary>
        internal static string getProductGuid()
        {
            string _strProductCode = "{21E62565-8639-457C-B64C-A3FF0A8B4D80}";
            // getProductCode returns an empty string when the key or value is missing or
            // unreadable. In all of those cases the built-in GUID above is returned instead.
            string strProductCode = getProductCode();
            if (string.IsNullOrEmpty(strProductCode))
            {
                strProductCode = _strProductCode;
            }
            return strProductCode;
        }

        /// <summary>
        /// Gets 64bit prefix if the environment is 64bit
        /// </summary>
        internal static string set64BitPath()
        {
            try
            {
                string sPath = "";
                if (is64BitSystem())
                {
                    // The returned prefix is inserted right after "Software\" in registry paths,
                    // so on 64-bit systems the lookup goes to the 32-bit registry view under
                    // Wow6432Node. The trailing backslash lets the next path segment be appended
                    // directly.
                    return "Wow6432Node\\";
                }
                return sPath;
            }
            catch { return ""; }
        }

        /// <summary>
        /// Returns IXVEVO Health Check path
        /// </summary>
        internal static string getHCPath()
        {
            string strRoot = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (is64BitSystem())
            {
                // On 64-bit systems the root becomes the " (x86)" sibling folder, for example
                // C:\Program Files becomes C:\Program Files (x86). The returned path ends in a
                // backslash so callers can append names directly.
                strRoot = strRoot + " (x86)";
            }
            return strRoot + "\\Velvito-Calmelix\\IXVEVO Health Check\\";
        }

        /// <summary>
        /// Returns Support Framework path
        /// </summary>
        internal static string getMainAppPath()
        {
            string strRoot = System.Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            if (is64BitSystem())
            {
                strRoot = strRoot + " (x86)";
            }
            // uninstallResources appends "Resources\\Resource.exe" to this path, which relies on
            // the trailing backslash.
            return strRoot + "\\Velvito-Calmelix\\IXVEVO Support Framework\\";
        }

        /// <summary>
        /// Removes HPBC, HPSI, HPPC and HPHC msi
        /// </summary>
        internal static void remOtherMSI()
        {           
            // The four products are removed one after another, each waiting for its msiexec run to
            // finish. remProduct catches its own failures, so one failed removal does not stop the
            // rest.
            string sProductCodeHPBC = "{669D4A35-146B-4314-89F1-1AC3D7B88367}";
            remProduct(sProductCodeHPBC);

            string sProductCodeHPSI = "{254C37AA-6B72-4300-84F6-98A82419187E}";
            remProduct(sProductCodeHPSI);

            string sProductCodeHPPC = "{228C6B46-64E2-404E-898A-EF0830603EF4}";
            remProduct(sProductCodeHPPC);

            string strHPHC = "{FAB0C302-CB18-4A7A-BA03-C3DC23101A68}";
            remProduct(strHPHC);
        }

        /// <summary>
        /// Removes directory
        /// </summary>
        internal static void deleteFiles(string strPath)
        {
            try
            {
                DirectoryInfo filesToDelete = new DirectoryInfo(strPath);
                // This deletes the folder and everything under it. A missing folder, a locked file
                // or a permission error is silently ignored.
                filesToDelete.Delete(true);
            }
            catch (Exception e) { }
        }

        /// <summary>
        /// Runs Resource.exe from the Support Framework's Resources folder with the uninstall switch
        /// </summary>
        internal static void uninstallResources()
        {
            try
            {
                string strPath = getMainAppPath() + "Resources\\Resource.exe";
                // The uninstaller runs only if it is present. The call blocks until it exits, and
                // its exit code is not checked.
                if (File.Exists(strPath))
                {
                    Process p = new Process();
                    ProcessStartInfo pi = new ProcessStartInfo();
                    pi.FileName = strPath;
                    pi.Arguments = "/uninstall";
                    pi.WindowStyle = ProcessWindowStyle.Hidden;
                    pi.CreateNoWindow = true;
                    p.StartInfo = pi;
                    p.Start();
                    p.WaitForExit();
                }
            }
            catch (Exception ec) { }
        }

        /// <summary>
        /// Removes MSI
        /// </summary>
        internal static void remProduct(string strProductCode)
        {
            try
            {
                Guid gProductCode;
                // Only strings that parse as a GUID ever reach the msiexec command line. Anything
                // else returns without launching a process.
                if (!Guid.TryParse(strProductCode, out gProductCode))
                {
                    return;
                }
             
                Process p = new Process();
                ProcessStartInfo pi = new ProcessStartInfo();
                string winDir = System.Environment.GetEnvironmentVariable("windir");
                pi.FileName = winDir + "\\system32\\msiexec.exe";
                // "/x" uninstalls the product with that code and "/qn" runs it with no UI. The
                // braces in the code are passed through unchanged, for example "/x {…} /qn".
                pi.Arguments = "/x " + strProductCode + " /qn";
                pi.WindowStyle = ProcessWindowStyle.Hidden;
              
                p.StartInfo = pi;
                p.Start();
                // This blocks the calling thread until msiexec exits. Its exit code is not
                // checked, so a product that was not installed looks the same as one that was
                // removed.
                p.WaitForExit();
            }
            catch (Exception ec) 
            {
                Console.WriteLine(ec.Message); 
            }
        }

        /// <summary>
        /// Sweep file by file
        /// </summary>
        internal static bool deleteFiles(string strPath, string strPattern)
        {
            try
            {
                DirectoryInfo dirinfo = new DirectoryInfo(strPath);
                // Only the top level of strPath is searched, and strPattern uses file-system
                // wildcards, for example "*.log".
                FileSystemInfo[] fsinfo = dirinfo.GetFileSystemInfos(strPattern);
                for (int i = 0; i < fsinfo.Length; i++)
                {
                    // Subfolders that match the pattern are skipped, so only files are deleted.
                    if ((fsinfo[i].Attributes & System.IO.FileAttributes.Directory) != System.IO.FileAttributes.Directory)
                    {
                        fsinfo[i].Delete();
                    }
                }
                return true;
            }
            catch
            {
                // The method returns false at the first failure. Files matched later in the list
                // are left in place, while those already deleted stay deleted.
                return false;
            }
        }

        /// <summary>
        /// Retrieves product code
        /// </summary>
        internal static string getProductCode()
        {
            try
            {
                // If the key does not exist, OpenSubKey returns null and the GetValue call throws.
                // The catch turns that into an empty string.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"Software\" + set64BitPath() + @"Velvito-Calmelix\HPActiveSupport");
                object o = rk.GetValue("Product", null);
                rk.Close();
                if (o != null)
                {
                    // A value that is not a string makes this cast throw, which the catch also
                    // turns into an empty string.
                    return (string)o;
                }
                return "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Supported language array
        /// </summary>
        internal static string[] getLanguageArray()
        {
            string[] arrLanguages = { "ar-SA", "pt-br", "pt-PT", "cs-CZ", "da-DK", "nl-NL", "en-US","fi-FI", "fr-FR",
                                         "de-DE", "el-GR", "he-IL", "hr-HR", "hu-HU", "it-IT", "ja-JP", "ko-KR","nb-NO",
                                         "pl-PL", "ru-RU", "zh-cn", "zh-hk", "zh-TW","es-ES", "sv-SE", "tr-TR"};
            // A new array is built on every call, so a caller can change it without affecting
            // others.
            return arrLanguages;
        }

        /// <summary>
        /// Get ASL language name
        /// </summary>
        internal static string getAslLanguage()
        {
            try
            {
                System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.CurrentUICulture;

                // Only the first two letters of the lowercased UI culture name choose the case,
                // for example "fr-CA" gives "fr" and returns "fr-FR". A culture with an empty
                // name, such as the invariant culture, makes Substring throw, and the catch
                // returns "en-US".
                switch (ci.Name.ToLower().Substring(0, 2))
                {
                    case "ar":      //arabic
                        return "ar-SA";
                    case "bg":      //Bulgarian
                        return "bg-BG";
                    case "ca":      //Catalan
                        // Catalan, Galician and Basque all fall back to the Spanish language
                        // element.
                        return "es-ES";
                    case "gl":      //Galician
                        return "es-ES";
                    case "eu":      //basque
                        return "es-ES";

                    case "pt":      //portuguese
                        if (ci.Name.ToLower() == "pt-br")
                        {
                            return "pt-BR";
                        }
                        else
                        {
                            return "pt-PT";
                        }
                    case "cs":      //Czech
                        return "cs-CZ";

                    case "da":      //danish
                        return "da-DK";

                    case "et":      //Estonian
                        return "et-EE";

                    case "nl":      //dutch
                        return "nl-NL";

                    case "en":      //english
                        return "en-US";

                    case "fi":      //finnish
                        return "fi-FI";

                    case "fr":      //french
                        return "fr-FR";

                    case "de":      //german
                        return "de-DE";

                    case "el":      //greek
                        return "el-GR";

                    case "he":      //hebrew
                        return "he-IL";

                    case "hu":      //hungarian
                        return "hu-HU";

                    case "it":      //italian
                        return "it-IT";

                    case "ja":      //japanese
                        return "ja-JP";
                    case "ko":      //korean
                        return "ko-KR";

                    case "lt":      //lithuanian
                        return "lt-LT";
                    case "lv":      //latvian
                        return "lv-LV";
                    case "nb":      //norwegian
                        return "nb-NO";
                    case "no":      //norwegian
                        return "nb-NO";
                    case "nn":      //norwegian
                        return "nb-NO";
                    case "pl":      //polish
                        return "pl-PL";
                    case "ro":      //Romanian
                        return "ro-RO";
                    case "ru":      //russian
                        return "ru-RU";
                    case "sk":      //Slovak
                        return "sk-SK";
                    case "sl":      //Slovenian
                        return "sl-SI";
                    case "sr":      //Serbian
                        return "sr-BA";
                    case "zh":      //chinese
                        // Only zh-cn, zh-hk and zh-tw are told apart. Any other Chinese culture
                        // name, for example "zh-sg", falls through to "zh-CN".
                        if (ci.Name.ToLower() == "zh-cn")
                        {
                            return "zh-CN";
                        }
                        else if (ci.Name.ToLower() == "zh-hk")
                        {
                            return "zh-HK";
                        }
                        else if (ci.Name.ToLower() == "zh-tw")
                        {
                            return "zh-TW";
                        }
                        else
                        {
                            return "zh-CN";
                        }
                    case "es":      //spanish
                        return "es-ES";

                    case "sv":      //swedish
                        return "sv-SE";

                    case "th":      //Thai
                        return "th-TH";
                    case "tr":      //turkish
                        return "tr-TR";
                    case "uk":      //Ukranian
                        return "uk-UA";

                    default:
                        // Languages without a case here use English.
                        return "en-US";
                }

            }
            catch
            {
                return "en-US";
            }
        }
    }
}
