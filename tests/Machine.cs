using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using NUnit.Framework;

namespace Tests
{
    /// <summary>
    /// Product state on the stand-in machine that stubs/machine lays out: Mono's registry folder,
    /// the product's folders and the stand-ins' calls log
    /// </summary>
    static class Machine
    {
        internal const string Product = @"Software\Velvito-Calmelix\HPActiveSupport";
        internal const string Code = "{11111111-2222-3333-4444-555555555555}";
        internal const string IS = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\InstallShield Uninstall Information\";
        internal const string ISFolder = "/Installshield Installation Information/";
        internal const string HC = "/Velvito-Calmelix/IXVEVO Health Check/";
        internal const string UUID = "5C3E7A10-94B2-11E6-8D1F-3A2B4C5D6E7F";
        internal static string strBin = Path.GetDirectoryName(typeof(Machine).Assembly.Location);
        internal static string strTemp = Environment.GetEnvironmentVariable("temp") + "/";
        internal static string strPrograms = Environment.GetEnvironmentVariable("programdata") + "/Start Menu/Programs/IXVEVO/";
        internal static string strStub = strBin + "/../stubs/program";

        /// <summary>
        /// Folder of a HKLM key
        /// </summary>
        private static string getKeyDir(string strKey)
        {
            return Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") + "/LocalMachine/" + strKey.ToLower().Replace('\\', '/');
        }

        /// <summary>
        /// Writes a key anew with the given name and string value pairs
        /// </summary>
        internal static void setValues(string strKey, params string[] arrPairs)
        {
            Directory.CreateDirectory(getKeyDir(strKey));
            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml("<values/>");
            for (int i = 0; i < arrPairs.Length; i += 2)
            {
                XmlElement xValue = xDoc.CreateElement("value");
                xValue.SetAttribute("name", arrPairs[i]);
                xValue.SetAttribute("type", "string");
                xValue.InnerText = arrPairs[i + 1];
                xDoc.DocumentElement.AppendChild(xValue);
            }
            xDoc.Save(getKeyDir(strKey) + "/values.xml");
        }

        /// <summary>
        /// Reads a value, null when the key or value is missing
        /// </summary>
        internal static string getValue(string strKey, string strName)
        {
            string strFile = getKeyDir(strKey) + "/values.xml";
            if (!File.Exists(strFile))
            {
                return null;
            }
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(strFile);
            XmlNode xNode = xDoc.SelectSingleNode("values/value[@name='" + strName + "']");
            return xNode == null ? null : xNode.InnerText;
        }

        internal static bool hasKey(string strKey)
        {
            return Directory.Exists(getKeyDir(strKey));
        }

        internal static void deleteKey(string strKey)
        {
            if (hasKey(strKey))
            {
                Directory.Delete(getKeyDir(strKey), true);
            }
        }

        /// <summary>
        /// Gives the system enclosure of the stand-in WMI a chassis type (stubs/machine seeds 10)
        /// </summary>
        internal static void setChassis(int iChassisType)
        {
            File.WriteAllText(Environment.GetEnvironmentVariable("WMI_REPOSITORY_PATH") + "/root/cimv2/win32_systemenclosure.xml",
                "<instances><instance><value name=\"ChassisTypes\" type=\"uint16[]\">" + iChassisType + "</value></instance></instances>");
        }

        /// <summary>
        /// Lines of the stand-ins' calls log
        /// </summary>
        internal static string[] getCalls()
        {
            string strFile = Environment.GetEnvironmentVariable("HPTCA_MACHINE") + "/calls.log";
            return File.Exists(strFile) ? File.ReadAllLines(strFile) : new string[0];
        }

        /// <summary>
        /// Index of the first call that starts so, -1 when none
        /// </summary>
        internal static int findCall(string strStart)
        {
            return Array.FindIndex(getCalls(), s => s.StartsWith(strStart));
        }

        /// <summary>
        /// Puts a copy of the stand-in program at a path
        /// </summary>
        internal static void addProgram(string strPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(strPath));
            File.Copy(strStub, strPath, true);
        }

        /// <summary>
        /// Registers an installed product of the given version with its settings and folders
        /// </summary>
        internal static void addProduct(string strVersion)
        {
            setValues(Product, "Version", strVersion, "Path", @"\Velvito-Calmelix\IXVEVO Support Framework\", "Product", Code);
            setValues(Product + @"\HPHC", "Path", @"\Velvito-Calmelix\IXVEVO Health Check\", "Frequency", "Weekly", "RunTime", "10:00",
                "Install", "Auto", "Send", "Yes", "SysID", "SYS1", "ProductID", "PID1");
            setValues(Product + @"\HPSF", "Country", "FR");
            setValues(Product + @"\HPSF\Tune-up", "RunTime", "11:00", "Frequency", "Monthly", "RunDay", "Friday");
            setValues(Product + @"\HPBC", "Path", @"\Velvito-Calmelix\IXVEVO Battery Check\");
            addProgram(HC + "tools/HPHASUtil.exe");
            Directory.CreateDirectory("/Velvito-Calmelix/IXVEVO Battery Check");
        }

        /// <summary>
        /// Runs a program of bin/ and returns what it printed. With bPressOK a window with an OK
        /// button is closed by Return; bShown tells whether one was.
        /// </summary>
        internal static string run(string strExe, string strArgs, bool bPressOK, out int iExitCode, out bool bShown)
        {
            Process p = new Process();
            p.StartInfo.FileName = "mono";
            p.StartInfo.Arguments = "\"" + strBin + "/" + strExe + "\" " + strArgs;
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.Start();
            bShown = false;
            for (int i = 0; !p.WaitForExit(500); i++)
            {
                if (i > 120)
                {
                    p.Kill();
                    Assert.Fail(strExe + " did not end");
                }
                if (bPressOK && xdotool("search --onlyvisible --name ^OK$") != "")
                {
                    xdotool("key Return");
                    bShown = true;
                }
            }
            iExitCode = p.ExitCode;
            return p.StandardOutput.ReadToEnd();
        }

        internal static string run(string strExe, string strArgs)
        {
            int iExitCode;
            bool bShown;
            return run(strExe, strArgs, false, out iExitCode, out bShown);
        }

        private static string xdotool(string strArgs)
        {
            Process p = Process.Start(new ProcessStartInfo("xdotool", strArgs) { UseShellExecute = false, RedirectStandardOutput = true });
            string strOut = p.StandardOutput.ReadToEnd().Trim();
            p.WaitForExit();
            return strOut;
        }

        /// <summary>
        /// Removes all product state that a test can leave
        /// </summary>
        internal static void reset()
        {
            string[] arrDirs = { "/Velvito-Calmelix", ISFolder, strPrograms,
                                   Environment.GetEnvironmentVariable("programdata") + "/Velvito-Calmelix",
                                   Environment.GetEnvironmentVariable("localAppdata") + "/Velvito-Calmelix" };
            foreach (string strDir in arrDirs.Where(Directory.Exists))
            {
                Directory.Delete(strDir, true);
            }
            foreach (string strFile in Directory.GetFiles(strTemp).Concat(Directory.GetFiles(Environment.GetEnvironmentVariable("windir") + "/help/oem")))
            {
                File.Delete(strFile);
            }
            File.Delete(Environment.GetEnvironmentVariable("HPTCA_MACHINE") + "/calls.log");
            deleteKey(@"Software\Velvito-Calmelix");
            deleteKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall");
        }
    }
}
