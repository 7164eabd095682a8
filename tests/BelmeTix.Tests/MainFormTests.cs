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
        [Fact]
        public void Downloads_offers_and_updates_the_device()
        {
            // the window works in Application.StartupPath, which is the test host's folder here
            foreach (string dir in new[] { "firmware", "tmp" })
                if (Directory.Exists(Path.Combine(Application.StartupPath, dir))) Directory.Delete(Path.Combine(Application.StartupPath, dir), true);
            SimulatedLive.PlugIn("400001", 0x10, "0100");
            using (ReleaseServer server = new ReleaseServer())
            {
                Properties.Settings.Default["ReleaseServer"] = server.Url;
                MainForm form = null;
                Thread ui = new Thread(delegate() { form = new MainForm(); Application.Run(form); });
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                Func<string, string> text = delegate(string name) { return (string)form.Invoke(new Func<string>(delegate { return form.Controls.Find(name, true)[0].Text; })); };
                Func<string, bool> enabled = delegate(string name) { return (bool)form.Invoke(new Func<bool>(delegate { return form.Controls.Find(name, true)[0].Enabled; })); };

                TestSupport.WaitFor(() => null != form && form.IsHandleCreated && enabled("btn_Update"), 60);
                Assert.Equal(new[] { "400001", "0100", "3" }, new[] { text("lbl_Serial"), text("lbl_Software"), text("lbl_APNs") });
                Assert.Equal("Live_0105.s19", ((ListView)form.Controls.Find("lv_Firmware", true)[0]).Items[0].Text);

                form.Invoke(new MethodInvoker(((Button)form.Controls.Find("btn_Update", true)[0]).PerformClick));
                TestSupport.WaitFor(() => "0105" == text("lbl_Software"), 60);
                Assert.Equal("Update erfolgreich.", text("lbl_Status"));
                form.Invoke(new MethodInvoker(form.Close));
                ui.Join();
            }
        }
    }
}
