/*
 * Calls csSettings directly to check its prerequisites and the upgrade settings it reads and
 * writes, against registry values each test sets through Machine. After every test, TearDown
 * restores .NET 3.5 Install=1, the BIOS manufacturer and family values, and chassis 10.
 */
using System;
using NUnit.Framework;
using installHPTCA;

namespace Tests
{
    /// <summary>
    /// The setup's csSettings as Program calls it, on registry state that each test makes
    /// </summary>
    [TestFixture]
    public class SettingsTests
    {
        const string NDP = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\v3.5";
        const string BIOS = @"HARDWARE\DESCRIPTION\System\BIOS";

        [TearDown]
        public void removeState()
        {
            Machine.reset();
            Machine.setValues(NDP, "Install", "1");
            Machine.setValues(BIOS, "SystemManufacturer", "Velvito-Calmelix", "SystemFamily", "IXVEVO Notebook PC");
            Machine.setChassis(10);
        }

        [Test]
        public void FrameworkPrerequisite()
        {
            // Install "1" passes, while "0" and a deleted key both fail.
            csSettings ISettings = new csSettings();
            Assert.IsTrue(ISettings.is35FrameworkInstalled());
            Machine.setValues(NDP, "Install", "0");
            Assert.IsFalse(ISettings.is35FrameworkInstalled());
            Machine.deleteKey(NDP);
            Assert.IsFalse(ISettings.is35FrameworkInstalled());
        }

        [Test]
        public void ManufacturerPrerequisite()
        {
            csSettings ISettings = new csSettings();
            // Only the expected manufacturer passes. Another name fails, and so does the BIOS key
            // after setValues is given no value pairs.
            Assert.IsFalse(ISettings.IsManufacturerFilteredOut());
            Machine.setValues(BIOS, "SystemManufacturer", "Other Computers Inc.");
            Assert.IsTrue(ISettings.IsManufacturerFilteredOut());
            Machine.setValues(BIOS);
            Assert.IsTrue(ISettings.IsManufacturerFilteredOut());
            Assert.IsFalse(ISettings.IsPLFilteredOut());
            Machine.setChassis(17);
            Assert.IsTrue(ISettings.IsPLFilteredOut());
        }

        [Test]
        public void SettingsSavedBeforeAnUpgradeAndWrittenBack()
        {
            csSettings ISettings = new csSettings();
            // With no product registered, the getters return "" and the send setting is false.
            Assert.AreEqual(new[] { "", "", "" }, new[] { ISettings.getScheduleFrequency(), ISettings.HPSATuneupRunDay, ISettings._SysID });
            Assert.IsFalse(ISettings.getHCSendSetting());
            Machine.addProduct("5.0.0.0");

            // The same instance, built before addProduct, now returns the product's values. The
            // getters therefore read the registry at call time rather than at construction.
            Assert.AreEqual(new[] { "Weekly", "10:00", "Auto" }, new[] { ISettings.getScheduleFrequency(), ISettings.getScheduleRunTime(), ISettings.getInstallSetting() });
            Assert.IsTrue(ISettings.getHCSendSetting());
            Assert.AreEqual(new[] { "11:00", "Monthly", "Friday" }, new[] { ISettings.HPSATuneupRunTime, ISettings.HPSATuneupFrequency, ISettings.HPSATuneupRunDay });
            Assert.AreEqual(new[] { "SYS1", "PID1" }, new[] { ISettings._SysID, ISettings._ProductID });

            // Path is set first so the test can show that writing SysID and ProductID leaves it
            // unchanged.
            Machine.setValues(Machine.Product + @"\HPHC", "Path", @"\Velvito-Calmelix\IXVEVO Health Check\");
            // Assigning these properties writes straight to Product\HPHC, as the reads below show.
            ISettings._SysID = "SYS2";
            ISettings._ProductID = "PID2";
            Assert.AreEqual("SYS2", Machine.getValue(Machine.Product + @"\HPHC", "SysID"));
            Assert.AreEqual("PID2", Machine.getValue(Machine.Product + @"\HPHC", "ProductID"));
            Assert.AreEqual(@"\Velvito-Calmelix\IXVEVO Health Check\", Machine.getValue(Machine.Product + @"\HPHC", "Path"));
        }
    }
}
