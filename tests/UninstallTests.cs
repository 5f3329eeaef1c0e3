/*
 * Runs UninstallHPTCA.exe against a fully installed state that addState builds, in each of its
 * modes. Those are no arguments, "/silent" with a product code, "/silent" or no arguments with
 * upgrade.txt present, and "/Services". Each test then checks the recorded commands, registry keys
 * and folders. Two tests call the helpers Tasks.deleteFiles and getAslLanguage directly, the
 * latter alongside installTasks in the installer.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using NUnit.Framework;

namespace Tests
{
    /// <summary>
    /// UninstallHPTCA's four modes, run as the README starts it, and the rules they rest on
    /// </summary>
    [TestFixture]
    public class UninstallTests
    {
        const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
        const string Update = @"Software\Velvito-Calmelix\IXVEVO Software Update";
        /// <summary>
        /// Shortcuts placed in Machine.strPrograms that a full uninstall must leave removed.
        /// </summary>
        static string[] arrShortcuts = { "IXVEVO Battery Check", "IXVEVO Health Check", "IXVEVO System Information", "IXVEVO Home Network Configuration" };
        /// <summary>
        /// Per-user and per-machine data folders. A full uninstall deletes both, while an upgrade
        /// keeps them.
        /// </summary>
        string strReg = Environment.GetEnvironmentVariable("localAppdata") + "/Velvito-Calmelix/IXVEVO Support Framework/Reg";
        string strData = Environment.GetEnvironmentVariable("programdata") + "/Velvito-Calmelix/IXVEVO Support Framework";

        [SetUp]
        public void addState()
        {
            Machine.reset();
            Machine.addProduct("5.0.0.0");
            Machine.setValues(Machine.IS + Machine.Code);
            Directory.CreateDirectory(Machine.ISFolder + Machine.Code);
            Machine.addProgram("/Velvito-Calmelix/IXVEVO Support Framework/Resources/Resource.exe");
            Directory.CreateDirectory(strReg);
            Directory.CreateDirectory(strData);
            // The scheduler value in both Run keys, which the full uninstall must clear.
            Machine.setValues(Run, "IXVEVO Health Check Scheduler", "HPHC.exe");
            Machine.setValues(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run", "IXVEVO Health Check Scheduler", "HPHC.exe");
            // Update settings that a full uninstall resets to never=0, NDays=7, Notify=0. An
            // upgrade leaves never at "1".
            Machine.setValues(Update, "never", "1", "NDays", "30", "Notify", "1");
            foreach (string strName in arrShortcuts)
            {
                // Creating an existing folder again does nothing, so this is harmless inside the
                // loop.
                Directory.CreateDirectory(Machine.strPrograms);
                File.WriteAllText(Machine.strPrograms + strName + ".lnk", "");
            }
        }

        [TearDown]
        public void removeState()
        {
            Machine.reset();
            // Leaves both Run keys present and empty after reset.
            Machine.setValues(Run);
            Machine.setValues(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run");
        }

        [Test]
        public void UninstallRemovesTheProduct()
        {
            Machine.run("UninstallHPTCA.exe", "");

            Assert.IsFalse(Machine.hasKey(Machine.IS + Machine.Code));
            Assert.IsFalse(Directory.Exists(Machine.ISFolder + Machine.Code));
            Assert.IsTrue(File.Exists(Machine.strTemp + "HPHASUtil.exe"));
            // Stopping the service must come before both the service uninstall and the
            // Resource.exe uninstall.
            int iStop = Machine.findCall("net.exe stop IXVEVO Health Check Service");
            Assert.Less(iStop, Machine.findCall(@"installutil.exe /u \Velvito-Calmelix\IXVEVO Health Check\hphc_service.exe"));
            Assert.Less(iStop, Machine.findCall("Resource.exe /uninstall"));
            Assert.AreNotEqual(-1, Machine.findCall("msiexec.exe /x {FAB0C302-CB18-4A7A-BA03-C3DC23101A68} /qn"));
            // The product's MSI removal must precede deleting its scheduled task.
            Assert.Less(Machine.findCall("msiexec.exe /x " + Machine.Code + " /qn"),
                Machine.findCall(@"schtasks.exe /Delete /TN \Velvito-Calmelix\IXVEVO Support Assistant /F"));
            Assert.IsFalse(Directory.Exists(strReg));
            Assert.IsFalse(Directory.Exists(strData));
            Assert.IsFalse(Machine.hasKey(Machine.Product));
            Assert.IsNull(Machine.getValue(Run, "IXVEVO Health Check Scheduler"));
            Assert.IsNull(Machine.getValue(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run", "IXVEVO Health Check Scheduler"));
            Assert.IsEmpty(Directory.GetFiles(Machine.strPrograms));
            Assert.AreEqual(new[] { "0", "7", "0" }, new[] { Machine.getValue(Update, "never"), Machine.getValue(Update, "NDays"), Machine.getValue(Update, "Notify") });
            Assert.IsFalse(Directory.Exists(Machine.HC));
            Assert.IsFalse(Directory.Exists("/Velvito-Calmelix/IXVEVO Battery Check"));
            Assert.AreEqual(-1, Machine.findCall("HPHASUtil.exe"), "PostInstall runs only when no product code is registered");
        }

        [Test]
        public void UninstallWithoutProductCodeShowsPostInstall()
        {
            // With this Product key state, the run is expected to take the post-install path. That
            // path runs HPHASUtil cleanup and uninstalls the fallback product code.
            Machine.setValues(Machine.Product, "Path", @"\Velvito-Calmelix\IXVEVO Support Framework\");

            Machine.run("UninstallHPTCA.exe", "");

            int iCleanup = Machine.findCall("HPHASUtil.exe /hascleanup");
            Assert.AreNotEqual(-1, iCleanup);
            Assert.AreNotEqual(-1, Machine.findCall("msiexec.exe /x {21E62565-8639-457C-B64C-A3FF0A8B4D80} /qn"), "the fallback product code");
            // The last msiexec call for the code beginning {669D4A35 must come right after the
            // cleanup.
            Assert.AreEqual(iCleanup + 1, Array.FindLastIndex(Machine.getCalls(), s => s.StartsWith("msiexec.exe /x {669D4A35")));
            Assert.IsFalse(Machine.hasKey(Machine.Product));
        }

        [Test]
        public void SilentUninstallKeepsTheMSIs()
        {
            // A second registered code alongside Machine.Code. "/silent" with this code must
            // remove only its registration and folder and must launch no msiexec. The Resource.exe
            // uninstall and the product cleanup still happen.
            string strOther = "{22222222-2222-3333-4444-555555555555}";
            Machine.setValues(Machine.IS + strOther);
            Directory.CreateDirectory(Machine.ISFolder + strOther);

            Machine.run("UninstallHPTCA.exe", "/silent " + strOther);

            Assert.IsFalse(Machine.hasKey(Machine.IS + strOther));
            Assert.IsFalse(Directory.Exists(Machine.ISFolder + strOther));
            Assert.IsTrue(Machine.hasKey(Machine.IS + Machine.Code));
            Assert.AreEqual(-1, Machine.findCall("msiexec.exe"));
            Assert.AreNotEqual(-1, Machine.findCall("Resource.exe /uninstall"));
            Assert.IsFalse(Machine.hasKey(Machine.Product));
            Assert.IsFalse(Directory.Exists(Machine.HC));
        }

        [Test]
        public void UpgradeKeepsTheFrameworkData()
        {
            // An upgrade.txt in temp switches to upgrade mode. The MSI and product key go, but the
            // data folders and the Update setting stay, and HPHASUtil is neither copied nor run.
            File.WriteAllText(Machine.strTemp + "upgrade.txt", "upgrade");

            Machine.run("UninstallHPTCA.exe", "");

            Assert.IsFalse(Machine.hasKey(Machine.IS + Machine.Code));
            Assert.AreNotEqual(-1, Machine.findCall("msiexec.exe /x " + Machine.Code + " /qn"));
            Assert.IsTrue(Directory.Exists(strReg));
            Assert.IsTrue(Directory.Exists(strData));
            Assert.IsFalse(File.Exists(Machine.strTemp + "HPHASUtil.exe"));
            Assert.AreEqual(-1, Machine.findCall("HPHASUtil.exe"));
            Assert.AreEqual("1", Machine.getValue(Update, "never"));
            Assert.IsFalse(Machine.hasKey(Machine.Product));
        }

        [Test]
        public void SilentUpgradeDoesNothing()
        {
            // The same marker with "/silent" must launch nothing and leave the registration and
            // the Product value untouched.
            File.WriteAllText(Machine.strTemp + "upgrade.txt", "upgrade");

            Machine.run("UninstallHPTCA.exe", "/silent");

            Assert.IsEmpty(Machine.getCalls());
            Assert.IsTrue(Machine.hasKey(Machine.IS + Machine.Code));
            Assert.AreEqual(Machine.Code, Machine.getValue(Machine.Product, "Product"));
        }

        [Test]
        public void ServicesStopsAndWritesTheCopyBatch()
        {
            // "/Services" stops the two services in this order and writes temp.bat. The batch
            // copies the uninstall tool and Resource.exe into temp, and the product key is kept.
            Machine.run("UninstallHPTCA.exe", "/Services");

            Assert.AreEqual(new[] { "net.exe stop TrustedInstaller", "net.exe stop IXVEVO Health Check Service" }, Machine.getCalls());
            // TrimEnd drops temp's trailing "/" before a backslash is appended, so a temp path
            // ending "x/" appears as "x\".
            Assert.AreEqual(new[] {
                "xcopy \"\\Velvito-Calmelix\\IXVEVO Health Check\\tools\\UninstallHPTCA.exe\" \"" + Machine.strTemp.TrimEnd('/') + "\\\" /r /y /d /s",
                "xcopy \"\\Velvito-Calmelix\\IXVEVO Support Framework\\Resources\\Resource.exe\" \"" + Machine.strTemp.TrimEnd('/') + "\\\" /r /y /d /s" },
                File.ReadAllLines(Machine.strTemp + "temp.bat"));
            Assert.IsTrue(Machine.hasKey(Machine.Product));
        }

        [Test]
        public void DeleteFilesLeavesSubfolders()
        {
            // A folder named sub.xml matches the pattern "*.xml" but must survive, since only
            // top-level files are deleted.
            string strDir = Machine.strTemp + "sweep";
            Directory.CreateDirectory(strDir + "/sub.xml");
            File.WriteAllText(strDir + "/a.xml", "");
            File.WriteAllText(strDir + "/b.txt", "");

            Assert.IsTrue(UninstallHPTCA.Tasks.deleteFiles(strDir, "*.xml"));
            Assert.AreEqual(new[] { strDir + "/b.txt" }, Directory.GetFiles(strDir));
            Assert.IsTrue(Directory.Exists(strDir + "/sub.xml"));
            // A missing folder gives false instead of throwing.
            Assert.IsFalse(UninstallHPTCA.Tasks.deleteFiles(strDir + "/missing", "*"));
            Directory.Delete(strDir, true);
        }

        [Test]
        public void AslLanguageFollowsTheRegion()
        {
            CultureInfo ciSaved = Thread.CurrentThread.CurrentUICulture;
            // UI culture paired with the expected language. pt-BR, pt-PT, zh-HK and zh-TW are
            // kept, zh-SG maps to zh-CN, nn-NO to nb-NO and ca-ES to es-ES. en-GB and the
            // invariant culture "" fall back to en-US.
            string[,] arrCases = { { "pt-BR", "pt-BR" }, { "pt-PT", "pt-PT" }, { "zh-HK", "zh-HK" }, { "zh-TW", "zh-TW" },
                                   { "zh-SG", "zh-CN" }, { "nn-NO", "nb-NO" }, { "ca-ES", "es-ES" }, { "en-GB", "en-US" }, { "", "en-US" } };
            try
            {
                for (int i = 0; i < arrCases.GetLength(0); i++)
                {
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(arrCases[i, 0]);
                    Assert.AreEqual(arrCases[i, 1], UninstallHPTCA.Tasks.getAslLanguage(), arrCases[i, 0]);
                    // The installer's installTasks must give the same answer as the uninstaller
                    // for every culture.
                    Assert.AreEqual(arrCases[i, 1], new installHPTCA.installTasks().getAslLanguage(), arrCases[i, 0]);
                }
            }
            finally
            {
                // Restored in finally so a failed assertion cannot leave another culture for later
                // tests.
                Thread.CurrentThread.CurrentUICulture = ciSaved;
            }
        }
    }
}
