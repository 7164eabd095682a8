/*
 * Drives BRADEDEX_Live against the one USB device that SimulatedLive plays: reading serial,
 * versions and APN list, writing an APN list, picking firmware from an update package, and
 * erasing, programming and verifying flash in the bootloader. Long operations end through
 * ProgressFinished_* events whose Result is a bool, so the helpers start a step, wait for its
 * event and read the result before going on. The device's mode matters throughout: information and
 * APN lists need the running application, flash steps need the bootloader, and the tests move
 * between the two with RestartDevice, DisableHardware and EnableHardware.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BRADEDEX.Devices;
using BRADEDEX.UpdateInfo;
using Xunit;

namespace BelmeTix.Tests
{
    public class BRADEDEX_LiveTests
    {
        /// <summary>
        /// Release files copied next to the test binaries; APNList.xml and BRADEDEX_Live.zip are
        /// read from here by several tests.
        /// </summary>
        private static readonly string RELEASE = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "release", "BelmeTix", "1.0");

        /// <summary>
        /// runs the steps one after the other, as the main window does, while each succeeds
        /// </summary>
        private static bool Run(BRADEDEX_Live live, params Func<bool>[] steps)
        {
            // Each call captures its own variable, so handlers still subscribed from an earlier
            // Run only write their own old copy and can't end this wait early.
            RunWorkerCompletedEventArgs finished = null;
            EventHandler<RunWorkerCompletedEventArgs> done = delegate(object s, RunWorkerCompletedEventArgs e) { finished = e; };
            // One handler serves all three flash operations, because the sequence runs only one of
            // them at a time.
            live.ProgressFinished_ErasingApp += done;
            live.ProgressFinished_ProgramApp += done;
            live.ProgressFinished_VerifyApp += done;
            foreach (Func<bool> step in steps)
            {
                // Cleared before each step so the wait below can't be met by the previous step's
                // completion.
                finished = null;
                // A false return means the step didn't start at all, for example in the wrong
                // device mode, and that fails the test rather than making Run return false.
                Assert.True(step());
                TestSupport.WaitFor(() => null != finished, 30);
                // The first operation whose Result is false stops the sequence, so later steps
                // never run after a failed one.
                if (!(bool)finished.Result) return false;
            }
            return true;
        }

        private static bool Flash(BRADEDEX_Live live)
        {
            // The order is required: the bootloader's PROGRAM only succeeds on bytes that are
            // still 0xFF, so programming without erasing first fails, and VERIFY then compares
            // flash byte by byte with the data sent.
            return Run(live, live.EraseApplication, live.LoadApplicationIntoDevice, live.VerifyApplicationInDevice);
        }

        private static bool SetAPNList(BRADEDEX_Live live, string file)
        {
            RunWorkerCompletedEventArgs finished = null;
            live.ProgressFinished_SettingAPN += delegate(object s, RunWorkerCompletedEventArgs e) { finished = e; };
            Assert.True(live.SetAPNList(file));
            // SetAPNList only starts the write; its outcome arrives later with
            // ProgressFinished_SettingAPN.
            TestSupport.WaitFor(() => null != finished, 20);
            return (bool)finished.Result;
        }

        private static void WaitForApplication(BRADEDEX_Live live)
        {
            // The test relies on EnableHardware undoing DisableHardware; the bootloader starts the
            // application only after about 3 s without a request, so up to 15 s are allowed.
            ManualResetEvent entered = new ManualResetEvent(false);
            live.ApplicationEntered += delegate { entered.Set(); };
            live.EnableHardware();
            Assert.True(entered.WaitOne(15000));
            // Reading the information again refreshes SoftwareVersion and Serialnumber for the
            // caller's asserts.
            Assert.True(live.GetDeviceInformations());
        }

        [Fact]
        public void Reads_device_information_and_writes_apn_list()
        {
            // A fresh device has an erased EEPROM whose first byte marks an empty APN list, so the
            // count starts at 0.
            BRADEDEX_Live live = TestSupport.Connect("200001", 0x10, "0100");
            Assert.True(live.GetDeviceInformations());
            // The hardware byte 0x10 is expected to be shown as 0100, and the software version is
            // the 0100 stored at the start of the application in flash.
            Assert.Equal(new[] { "200001", "0100", "0100", " ", "0" }, new[] { live.Serialnumber, live.SoftwareVersion, live.HardwareVersion, live.Testversion, live.APN_LIST.Count.ToString() });

            // The list is read back from the device after writing, so the asserts check what the
            // EEPROM holds rather than what the file says.
            Assert.True(SetAPNList(live, Path.Combine(RELEASE, "APNList.xml")) && live.GetDeviceInformations());
            // Fields are joined with slashes, so an empty field leaves two slashes side by side,
            // as in the second entry.
            Assert.Equal(new[] { "26201/internet.telekom/telekom/tm/", "26202/web.vodafone.de///", "26203/internet.eplus.de/eplus/gprs/PAP" },
                live.APN_LIST.Select(a => a.PLMN + "/" + a.APN + "/" + a.USER + "/" + a.PASS + "/" + a.AUTHENTICATIONTYPE));
            Assert.False(live.APN_LIST[0] == null);
        }

        [Fact]
        public void Offers_the_firmware_that_fits_the_device()
        {
            // Name, Country, DowngradeAllowed, SpecificSerials, Version, Hardwareversion, MinimumRequiredVersion
            string[][] table = {
                new[] { "hw11.s19",        "XX", "false", "",       "01.05", "11", "01.00" },
                new[] { "hw12.s19",        "XX", "false", "",       "01.05", "12", "01.00" },
                new[] { "same.s19",        "XX", "false", "",       "01.00", "10", "01.00" },
                new[] { "required.s19",    "XX", "false", "",       "01.05", "10", "01.02" },
                new[] { "corrupt.s19",     "XX", "false", "",       "01.05", "10", "01.00" },
                new[] { "missing.s19",     "XX", "false", "",       "01.05", "10", "01.00" },
                new[] { "otherserial.s19", "XX", "false", "999999", "01.06", "10", "01.00" },
                new[] { "serial.s19",      "XX", "false", "300001", "01.06", "10", "01.00" },
                new[] { "downgrade.s19",   "XX", "true",  "",       "00.09", "10", "00.00" },
                new[] { "country.s19",     "DE", "false", "",       "01.05", "10", "01.00" },
            };
            Dictionary<string, byte[]> entries = new Dictionary<string, byte[]>();
            StringBuilder index = new StringBuilder("<UpdateInfo><Fileversion>1</Fileversion><Releasedate>2026-12-01T00:00:00</Releasedate>");
            // Each row becomes one Country entry in index.xml, and its version without the dot
            // (01.05 becomes 0105) is passed to TestSupport.S19 to build the image.
            foreach (string[] row in table)
            {
                byte[] firmware = TestSupport.S19(row[4].Replace(".", ""));
                // missing.s19 is listed in the index but left out of the zip.
                if ("missing.s19" != row[0]) entries[row[0]] = firmware;
                // corrupt.s19's MD5 is taken over a single zero byte, so it can't match the file
                // in the package.
                string md5 = TestSupport.Md5("corrupt.s19" == row[0] ? new byte[1] : firmware);
                // SpecificSerials is only written when a row names a serial: otherserial.s19 names
                // 999999, serial.s19 the device's own 300001.
                index.AppendFormat("<Country><Name>{0}</Name><DowngradeAllowed>{1}</DowngradeAllowed>{2}<Software><Version>{3}</Version><Hardwareversion>{4}</Hardwareversion>"
                    + "<Firmware><Name>{5}</Name><MD5>{6}</MD5><MinimumRequiredVersion>{7}</MinimumRequiredVersion></Firmware></Software></Country>",
                    row[1], row[2], "" == row[3] ? "" : "<SpecificSerials><Serial>" + row[3] + "</Serial></SpecificSerials>", row[4], row[5], row[0], md5, row[6]);
            }
            entries["index.xml"] = Encoding.UTF8.GetBytes(index.Append("</UpdateInfo>").ToString());
            string dir = TestSupport.NewDirectory();
            TestSupport.Zip(Path.Combine(dir, "package.zip"), entries);

            BRADEDEX_Live live = TestSupport.Connect("300001", 0x11, "0100");
            Assert.True(live.GetDeviceInformations());
            Firmware[] offered = live.GetDownloadableFiles(Path.Combine(dir, "package.zip"), dir + @"\tmp");

            // Only these three rows are expected to be offered; every other row of the table must
            // be dropped.
            Assert.Equal(new[] { "hw11.s19", "serial.s19", "downgrade.s19" }, offered.Select(f => Path.GetFileName(f.Name)));
            // A package path that doesn't exist yields an empty array, not null or an exception.
            Assert.Equal(new Firmware[0], live.GetDownloadableFiles(Path.Combine(dir, "none.zip"), dir + @"\tmp"));
        }

        [Fact]
        public void Updates_the_firmware_and_fails_a_verify_that_differs()
        {
            string dir = TestSupport.NewDirectory();
            BRADEDEX_Live live = TestSupport.Connect("500001", 0x10, "0100");
            Assert.True(live.GetDeviceInformations());
            // The release package must offer exactly one firmware for this device, or Single
            // throws.
            Firmware update = live.GetDownloadableFiles(Path.Combine(RELEASE, "BRADEDEX_Live.zip"), dir + @"\tmp").Single();
            Assert.True(live.ReadS19File(update.Name));

            ManualResetEvent bootloader = new ManualResetEvent(false);
            // Subscribed before RestartDevice so the switch to the bootloader can't be missed.
            live.BootloaderEntered += delegate { bootloader.Set(); };
            // After the RESET answer the device moves to its bootloader on the next timer tick,
            // within about 100 ms; DisableHardware right after keeps the application interface
            // hidden even if the bootloader starts the application again.
            Assert.True(live.RestartDevice());
            live.DisableHardware();
            Assert.True(bootloader.WaitOne(5000));
            Assert.True(Flash(live));

            // The new image is only loaded into the BRADEDEX_Live object; the device still holds
            // the 0105 firmware, so the verify must find a difference.
            File.WriteAllBytes(Path.Combine(dir, "other.s19"), TestSupport.S19("0200"));
            Assert.True(live.ReadS19File(Path.Combine(dir, "other.s19")));
            Assert.False(Run(live, live.VerifyApplicationInDevice));

            // No flash request follows now, so after about 3 s the bootloader starts the newly
            // programmed application.
            WaitForApplication(live);
            Assert.Equal("0105", live.SoftwareVersion);
        }

        [Fact]
        public void Gives_a_damaged_device_recovery_firmware()
        {
            string dir = TestSupport.NewDirectory();
            // Null software leaves the application area erased, so the device comes up only in its
            // bootloader and has no application interface to read information from.
            BRADEDEX_Live live = TestSupport.Connect("600001", 0x10, null);
            Assert.False(live.GetDeviceInformations());
            // Called before asking for downloads; the test expects the package list to then
            // contain Live_Recovery_0105.s19.
            live.DeviceIsDamaged();
            Firmware recovery = live.GetDownloadableFiles(Path.Combine(RELEASE, "BRADEDEX_Live.zip"), dir + @"\tmp").Single(f => f.Name.EndsWith("Live_Recovery_0105.s19"));
            Assert.True(live.ReadS19File(recovery.Name));
            // No restart is needed, since the device already runs its bootloader.
            Assert.True(Flash(live));

            WaitForApplication(live);
            // The serial number is kept apart from flash, so it survives the erase.
            Assert.Equal(new[] { "600001", "0105" }, new[] { live.Serialnumber, live.SoftwareVersion });
        }

        [Fact]
        public void Refuses_steps_the_device_is_not_in_for()
        {
            string dir = TestSupport.NewDirectory();
            BRADEDEX_Live application = TestSupport.Connect("700001", 0x10, "0100");
            // || stops at the first true, so the assert holds only when all three flash steps
            // refuse the device that runs its application.
            Assert.False(application.EraseApplication() || application.LoadApplicationIntoDevice() || application.VerifyApplicationInDevice());
            Assert.False(application.SetAPNList(Path.Combine(dir, "missing.xml")));
            Assert.False(application.ReadS19File(Path.Combine(dir, "missing.s19")));

            BRADEDEX_Live bootloader = TestSupport.Connect("700002", 0x10, null);
            // In bootloader mode the application's commands are refused, even with a valid APN
            // list file.
            Assert.False(bootloader.GetDeviceInformations() || bootloader.RestartDevice() || bootloader.SetAPNList(Path.Combine(RELEASE, "APNList.xml")));
        }

        [Fact]
        public void Ignores_an_apn_list_older_than_file_version_4()
        {
            string dir = TestSupport.NewDirectory();
            // Only the FileVersion element changes, so the rest of the list stays valid.
            File.WriteAllText(Path.Combine(dir, "old.xml"), File.ReadAllText(Path.Combine(RELEASE, "APNList.xml")).Replace("<FileVersion>4</FileVersion>", "<FileVersion>3</FileVersion>"));
            BRADEDEX_Live live = TestSupport.Connect("900001", 0x10, "0100");
            Assert.True(live.GetDeviceInformations());
            // SetAPNList still reports success, yet the list read back must stay empty: the old
            // version is ignored, not rejected.
            Assert.True(SetAPNList(live, Path.Combine(dir, "old.xml")) && live.GetDeviceInformations());
            Assert.Empty(live.APN_LIST);
        }
    }
}
