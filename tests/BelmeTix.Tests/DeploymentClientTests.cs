/*
 * Exercises DeploymentClient against a local ReleaseServer whose Files map holds what it serves by
 * path: checking for updates, downloading into the firmware folder under the given root, reporting
 * progress and failure, and keeping downloads inside the application directory. Check_Updates
 * answers with a returnvalues member; Update has finished when it returns, UpdateAsync signals
 * UpdateComplete, and update_failed tells the outcome in both cases.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using BRADEDEX.Deployment;
using Xunit;

namespace BelmeTix.Tests
{
    public class DeploymentClientTests
    {
        [Fact]
        public void Fetches_firmware_package_and_apn_list_then_is_up_to_date()
        {
            string root = TestSupport.NewDirectory();
            Directory.CreateDirectory(Path.Combine(root, "firmware"));
            // A file already in firmware must survive the update, as the later listing checks.
            File.WriteAllText(Path.Combine(root, "firmware", "old.zip"), "old package");
            using (ReleaseServer server = new ReleaseServer())
            {
                DeploymentClient client = new DeploymentClient("BelmeTix", server.Url, root);
                int percent = 0;
                // Keeps only the last reported percentage, which must end at 100.
                client.DownloadStateChanged += delegate(object s, DeploymentClientEventArgs e) { percent = e.PercentDone; };
                Assert.Equal(DeploymentClient.returnvalues.UPDATE_AVAILABLE, client.Check_Updates());

                client.Update(false);

                Assert.False(client.update_failed);
                Assert.Equal(100, percent);
                // Sorted by name so the comparison doesn't depend on directory order.
                Assert.Equal(new[] { "APNList.xml", "BRADEDEX_Live.zip", "old.zip" }, Directory.GetFiles(Path.Combine(root, "firmware")).Select(Path.GetFileName).OrderBy(n => n).ToArray());
                Assert.Equal(server.Files["/BelmeTix/1.0/BRADEDEX_Live.zip"], File.ReadAllBytes(Path.Combine(root, "firmware", "BRADEDEX_Live.zip")));
                Assert.Equal(DeploymentClient.returnvalues.NO_UPDATE_AVAILABLE, client.Check_Updates());
            }
        }

        [Fact]
        public void Reports_a_release_server_it_cannot_use()
        {
            string root = TestSupport.NewDirectory();
            // A free port with nothing listening makes the release server unreachable.
            DeploymentClient offline = new DeploymentClient("BelmeTix", "http://localhost:" + TestSupport.FreePort(), root);
            Assert.Equal(DeploymentClient.returnvalues.FILE_NOT_FOUND, offline.Check_Updates());
            ManualResetEvent complete = new ManualResetEvent(false);
            offline.UpdateComplete += delegate { complete.Set(); };
            offline.UpdateAsync(false);
            // Failure shows up in update_failed after UpdateComplete, not as an exception.
            Assert.True(complete.WaitOne(10000) && offline.update_failed);
            using (ReleaseServer server = new ReleaseServer())
            {
                // A product name the server doesn't know is reported the same way as an
                // unreachable server.
                Assert.Equal(DeploymentClient.returnvalues.FILE_NOT_FOUND, new DeploymentClient("OtherProduct", server.Url, root).Check_Updates());
            }
        }

        [Fact]
        public void Installs_new_files_on_self_update_and_reports_files_it_cannot_install()
        {
            using (ReleaseServer server = new ReleaseServer())
            {
                string root = TestSupport.NewDirectory();
                DeploymentClient client = new DeploymentClient("BelmeTix", server.Url, root);
                // The self-update path, which must also leave the client up to date.
                client.Update(true);
                Assert.False(client.update_failed);
                Assert.Equal(DeploymentClient.returnvalues.NO_UPDATE_AVAILABLE, client.Check_Updates());

                // the package changes on its way, the APN list is missing
                server.Files["/BelmeTix/1.0/BRADEDEX_Live.zip"] = server.Files["/BelmeTix/1.0/BRADEDEX_Live.zip"].Concat(new byte[1]).ToArray();
                // With the package altered and the APN list gone, the whole update must fail.
                server.Files.Remove("/BelmeTix/1.0/APNList.xml");
                root = TestSupport.NewDirectory();
                client = new DeploymentClient("BelmeTix", server.Url, root);
                client.Update(false);
                Assert.True(client.update_failed);
                // Directory.GetFiles needs the folder to exist, so the test expects firmware to be
                // there yet empty: nothing from the failed update is kept.
                Assert.Empty(Directory.GetFiles(Path.Combine(root, "firmware")));
            }
        }

        [Fact]
        public void Writes_no_file_outside_the_application_directory()
        {
            // The root sits one level below a fresh directory, so a path leaving it can be checked
            // for in that parent.
            string root = Directory.CreateDirectory(Path.Combine(TestSupport.NewDirectory(), "app")).FullName;
            using (ReleaseServer server = new ReleaseServer())
            {
                string xml = Encoding.UTF8.GetString(server.Files["/BelmeTix/deployment.xml"]);
                server.Files["/BelmeTix/deployment.xml"] = Encoding.UTF8.GetBytes(xml.Replace(@"<Location>\firmware\</Location>", @"<Location>\..\escaped\</Location>"));

                new DeploymentClient("BelmeTix", server.Url, root).Update(false);

                // Whether the update succeeds isn't checked; only that nothing appears in the
                // sibling escaped directory.
                Assert.False(Directory.Exists(Path.Combine(Path.GetDirectoryName(root), "escaped")));
            }
        }
    }
}
