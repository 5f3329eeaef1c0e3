/*
 * Runs installHPTCA.exe end to end against state that Machine prepares and records. Each test
 * seeds registry values, files and the chassis type, runs the executable with arguments, then
 * checks the exit code, whether a window appeared, standard output and the ordered list of
 * launched commands. findCall gives a command's index in that list, or -1 when it never ran. The
 * tests then inspect the registry and files left behind.
 */
using System;
using System.IO;
using NUnit.Framework;

namespace Tests
{
    /// <summary>
    /// installHPTCA's jobs, run as the README starts it
    /// </summary>
    [TestFixture]
    public class InstallTests
    {
        const string NDP = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5";
        const string FileAssociation = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileAssociation";
        /// <summary>
        /// A product code registered under Machine.IS with its folder under Machine.ISFolder.
        /// SilentCleanInstall expects the install to remove both.
        /// </summary>
        const string ISCode = "{495A8A3C-8FD0-4C46-9979-95C26181A1AB}";

        /// <summary>
        /// Runs both before and after every test, so each starts from the same baseline whatever
        /// the previous one left.
        /// </summary>
        [SetUp]
        [TearDown]
        public void removeState()
        {
            Machine.reset();
            // Clears the variable that InstallShowsCompleted sets to make the installer step end
            // with 67.
            Environment.SetEnvironmentVariable("MSIINSTALLER_EXIT", null);
            Machine.setValues(NDP, "Install", "1");
            Machine.setValues(FileAssociation);
            // Chassis 10 passes the platform filter; 17 fails it, as SettingsTests shows.
            Machine.setChassis(10);
        }

        [TestCase("framework")]
        [TestCase("server")]
        public void FailingPrerequisiteShowsItsMessage(string strFailing)
        {
            // "server" fails the platform filter through chassis 17, and "framework" removes the
            // .NET 3.5 key. Both must stop the setup in the same way.
            if (strFailing == "server")
            {
                Machine.setChassis(17);
            }
            else
            {
                Machine.deleteKey(NDP);
            }
            int iExitCode;
            bool bShown;

            string strOut = Machine.run("installHPTCA.exe", "/s", true, out iExitCode, out bShown);

            Assert.IsTrue(bShown);
            // The observed exit code keeps only the low byte of 1602. 1602 is 0x642, so the
            // expected value is 0x42 = 66.
            Assert.AreEqual(1602 & 0xFF, iExitCode);
            Assert.AreEqual("", strOut);
            // A failed prerequisite must stop before the installer is ever launched.
            Assert.AreEqual(-1, Machine.findCall("msiinstaller.exe"));
        }

        [Test]
        public void NewerVersionIsKeptSilently()
        {
            Machine.addProduct("9.0.0.0");
            int iExitCode;
            bool bShown;

            Machine.run("installHPTCA.exe", "/s", true, out iExitCode, out bShown);

            Assert.IsFalse(bShown);
            Assert.AreEqual(1602 & 0xFF, iExitCode);
            Assert.IsEmpty(Machine.getCalls());
            Assert.AreEqual("9.0.0.0", Machine.getValue(Machine.Product, "Version"));
        }

        [Test]
        public void SilentCleanInstall()
        {
            // An older copy of the uninstall tool that the install must overwrite with the one
            // from Machine.strBin.
            string strOldTool = Machine.HC + "tools/UninstallHPTCA.exe";
            Machine.setValues(Machine.IS + ISCode);
            Directory.CreateDirectory(Machine.ISFolder + ISCode);
            Machine.addProgram(Machine.HC + "tools/HPHASUtil.exe");
            File.WriteAllText(strOldTool, "old");
            File.WriteAllText(Machine.HC + "tools/asl.txt", "id");
            string strRes = "/Velvito-Calmelix/IXVEVO Support Framework/Resources/";
            Machine.addProgram(strRes + "HPSA_Res.exe");
            Directory.CreateDirectory(strRes + "Install");
            // The command line stored in HPSA_Res.txt is expected to run as "HPSA_Res.exe
            // /uninstall /q".
            File.WriteAllText(strRes + "Install/HPSA_Res.txt", "\"" + strRes + "HPSA_Res.exe\" /uninstall /q");
            Directory.CreateDirectory(Machine.strPrograms);
            File.WriteAllText(Machine.strPrograms + "IXVEVO Health Check.lnk", "");
            File.WriteAllText(Machine.strPrograms + "Wireless Home Network Setup.lnk", "");
            // The install must drop only the Support entry, turning "Games;Support;Help;" into
            // "Games;Help;".
            Machine.setValues(FileAssociation, "AddRemoveNames", "Games;Support;Help;");
            int iExitCode;
            bool bShown;

            string strOut = Machine.run("installHPTCA.exe", "/s INSTALLDIR=x", true, out iExitCode, out bShown);

            StringAssert.EndsWith("0", strOut);
            Assert.IsFalse(bShown);
            string[] arrOrder = { "net.exe stop IXVEVO Health Check Service", "net.exe stop trustedinstaller", "wscript.exe " + Machine.strBin + "\\HPHASInstall.jse PRE",
                                  "HPSA_Res.exe /uninstall /q", "msiinstaller.exe /s INSTALLDIR=x", "taskkill /IM UninstallHPActiveSupportLibrary.exe /T /F",
                                  "Resource.exe", "install.cmd", "regsvr32.exe /s \\IXVEVO\\Common\\hpupdatecomponent.dll", "HPHASUtil.exe /hasinstall" };
            // Compares neighbours from the second entry on. Every entry after the first must be
            // present, since -1 can never exceed its predecessor's index, and each must come later
            // than the one before. The message names the command that broke the order.
            for (int i = 1; i < arrOrder.Length; i++)
            {
                Assert.Less(Machine.findCall(arrOrder[i - 1]), Machine.findCall(arrOrder[i]), arrOrder[i]);
            }
            Assert.AreNotEqual(-1, Machine.findCall("HPSF_Utils.exe /SetFirstBootTask"));
            // Helper commands may run, but HPSF.exe itself must not.
            Assert.AreEqual(-1, Machine.findCall("HPSF.exe"));
            Assert.IsFalse(Machine.hasKey(Machine.IS + ISCode));
            Assert.IsFalse(Directory.Exists(Machine.ISFolder + ISCode));
            Assert.AreEqual("en-US", Machine.getValue(Machine.Product, "Language"));
            Assert.AreEqual("IXVEVO Notebook PC", Machine.getValue(Machine.Product, "ProductFamily"));
            Assert.AreEqual(File.ReadAllBytes(Machine.strBin + "/UninstallHPTCA.exe"), File.ReadAllBytes(strOldTool));
            // Existing content of asl.txt must survive the install.
            Assert.AreEqual("id", File.ReadAllText(Machine.HC + "tools/asl.txt"));
            Assert.IsEmpty(Directory.GetFiles(Machine.strPrograms));
            Assert.AreEqual("Games;Help;", Machine.getValue(FileAssociation, "AddRemoveNames"));
            Assert.AreEqual(System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName, Machine.getValue(Machine.Product + @"\HPSF", "Country"));
            // The shared-DLL reference count for the uninstall tool must end at "2".
            Assert.AreEqual("2", Machine.getValue(@"SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDLLs", @"\Velvito-Calmelix\IXVEVO Health Check\Tools\UninstallHPTCA.exe"));
            Assert.AreEqual(Machine.UUID, Machine.getValue(@"Software\Velvito-Calmelix\System Properties", "UUID"));
            // With chassis 10 no ProductType is written; chassis 3 gives "Desktop" in
            // InstallShowsCompleted.
            Assert.IsNull(Machine.getValue(Machine.Product, "ProductType"));
            Assert.IsFalse(File.Exists(Environment.GetEnvironmentVariable("windir") + "/help/oem/init.txt"));
            Assert.IsFalse(File.Exists(Machine.strTemp + "upgrade.txt"));
        }

        [Test]
        public void InstallShowsCompleted()
        {
            // Without "/s" the window appears, and the installer's 67 must reach both the output
            // and the exit code.
            Environment.SetEnvironmentVariable("MSIINSTALLER_EXIT", "67");
            Machine.setChassis(3);
            int iExitCode;
            bool bShown;

            string strOut = Machine.run("installHPTCA.exe", "", true, out iExitCode, out bShown);

            Assert.IsTrue(bShown);
            StringAssert.EndsWith("67", strOut);
            Assert.AreEqual(67, iExitCode);
            Assert.AreNotEqual(-1, Machine.findCall("HPHASUtil.exe /hasinstall"));
            Assert.IsTrue(File.Exists(Machine.HC + "tools/asl.txt"));
            Assert.AreEqual("Desktop", Machine.getValue(Machine.Product, "ProductType"));
        }

        [Test]
        public void UpgradeRestoresTheSettings()
        {
            Machine.addProduct("5.0.0.0");

            Machine.run("installHPTCA.exe", "/s");

            Assert.Less(Machine.findCall("msiexec.exe /x " + Machine.Code + " /qn"), Machine.findCall("msiinstaller.exe /s"));
            Assert.IsTrue(File.Exists(Machine.strTemp + "UninstallHPTCA.exe"));
            Assert.IsFalse(Machine.hasKey(Machine.Product + @"\HPBC"));
            Assert.IsFalse(Directory.Exists("/Velvito-Calmelix/IXVEVO Battery Check"));
            Assert.IsNull(Machine.getValue(Machine.Product, "Product"));
            Assert.AreNotEqual("FR", Machine.getValue(Machine.Product + @"\HPSF", "Country"));
            Assert.AreEqual(new[] { "Weekly", "10:00", "Auto", "Yes", "SYS1", "PID1" }, getHCValues("Frequency", "RunTime", "Install", "Send", "SysID", "ProductID"));
            Assert.AreEqual(new[] { "11:00", "Monthly", "Friday" }, getTuneupValues());
            Assert.IsFalse(File.Exists(Machine.strTemp + "upgrade.txt"));
        }

        [Test]
        public void UpgradeFromVersion4RestoresInstallAndSend()
        {
            Machine.addProduct("4.2.0.0");

            Machine.run("installHPTCA.exe", "/s");

            Assert.AreNotEqual(-1, Machine.findCall("msiexec.exe /x " + Machine.Code + " /qn"));
            Assert.AreEqual(new[] { "Auto", "Yes" }, getHCValues("Install", "Send"));
            Assert.AreEqual(new string[] { null, null, null }, getTuneupValues());
        }

        [Test]
        public void SameVersionReinstallsWithoutUninstall()
        {
            Machine.addProduct("5.1.0.0");

            Machine.run("installHPTCA.exe", "/s");

            Assert.AreEqual(-1, Machine.findCall("schtasks.exe"));
            Assert.IsFalse(File.Exists(Machine.strTemp + "UninstallHPTCA.exe"));
            Assert.AreNotEqual(-1, Machine.findCall("msiinstaller.exe /s"));
            Assert.IsTrue(Machine.hasKey(Machine.Product + @"\HPBC"));
        }

        /// <summary>
        /// Reads the named values under Product\HPHC in the given order, with null for any that are
        /// missing.
        /// </summary>
        private static string[] getHCValues(params string[] arrNames)
        {
            return Array.ConvertAll(arrNames, s => Machine.getValue(Machine.Product + @"\HPHC", s));
        }

        private static string[] getTuneupValues()
        {
            // Fixed order RunTime, Frequency, RunDay, matching the expected arrays above.
            return Array.ConvertAll(new[] { "RunTime", "Frequency", "RunDay" }, s => Machine.getValue(Machine.Product + @"\HPSF\Tune-up", s));
        }
    }
}
