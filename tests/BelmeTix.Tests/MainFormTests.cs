/*
 * Runs the real main window on its own STA thread against a local ReleaseServer and a freshly
 * plugged-in device, then checks what the window shows and that its update button takes the device
 * from software 0100 to 0105. Every control access goes through Invoke, since the controls belong
 * to the window's thread.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using BRADEDEX.WinUSB;
using Xunit;

namespace BelmeTix.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// the window works in Application.StartupPath, which is the test host's folder here
        /// </summary>
        private static void RemoveDownloads()
        {
            // Run before and after the test, so each run starts without earlier downloads and
            // leaves none behind.
            foreach (string dir in new[] { "firmware", "tmp" })
                if (Directory.Exists(Path.Combine(Application.StartupPath, dir))) Directory.Delete(Path.Combine(Application.StartupPath, dir), true);
        }

        [Fact]
        public void Downloads_offers_and_updates_the_device()
        {
            RemoveDownloads();
            // Replaces whatever device other tests left with serial 400001 running software 0100.
            SimulatedLive.PlugIn("400001", 0x10, "0100");
            using (ReleaseServer server = new ReleaseServer())
            {
                // Set before the window is created so it talks to the local server.
                Properties.Settings.Default["ReleaseServer"] = server.Url;
                MainForm form = null;
                Thread ui = new Thread(delegate() { form = new MainForm(); Application.Run(form); });
                // Windows Forms needs a single-threaded apartment for its UI thread.
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                Func<string, Control> find = delegate(string name) { return form.Controls.Find(name, true)[0]; };
                Func<string, string> text = delegate(string name) { return (string)form.Invoke(new Func<string>(delegate { return find(name).Text; })); };

                // form is assigned on the UI thread, so it is checked for null and a handle before
                // Invoke can be used.
                TestSupport.WaitFor(() => null != form && form.IsHandleCreated && (bool)form.Invoke(new Func<bool>(delegate { return find("btn_Update").Enabled; })), 60);
                // 3 matches the three entries in the release APN list.
                Assert.Equal(new[] { "400001", "0100", "3" }, new[] { text("lbl_Serial"), text("lbl_Software"), text("lbl_APNs") });
                Assert.Equal("Live_0105.s19", (string)form.Invoke(new Func<string>(delegate { return ((ListView)find("lv_Firmware")).Items[0].Text; })));

                form.Invoke(new MethodInvoker(((Button)find("btn_Update")).PerformClick));
                TestSupport.WaitFor(() => "0105" == text("lbl_Software"), 60);
                Assert.Equal("Update erfolgreich.", text("lbl_Status"));
                // Closing the window ends Application.Run, which lets Join return.
                form.Invoke(new MethodInvoker(form.Close));
                ui.Join();
            }
            RemoveDownloads();
        }
    }
}
