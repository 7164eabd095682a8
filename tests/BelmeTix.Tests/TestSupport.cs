/*
 * Shared helpers for the tests: a loopback HTTP server for the release folder in the test output
 * directory, plus helpers for free ports, temporary directories, timed polling, MD5 hashes, S19
 * firmware, zip files and simulated devices. ReleaseServer loads every file into Files once, then
 * answers requests on a background thread until disposed. Connect plugs a device into
 * SimulatedLive before creating BRADEDEX_Live, then waits until it reports either mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using BRADEDEX.Devices;
using BRADEDEX.WinUSB;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BelmeTix.Tests
{
    /// <summary>
    /// A release server on loopback: serves the files of stubs/release, which tests may change.
    /// </summary>
    sealed class ReleaseServer : IDisposable
    {
        /// <summary>
        /// Keys are URL paths with a leading slash and forward slashes, so release/a/b.zip becomes
        /// "/a/b.zip"; requests are looked up here, so later edits change what is served.
        /// </summary>
        public readonly Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
        public readonly string Url = "http://localhost:" + TestSupport.FreePort();
        private readonly HttpListener listener = new HttpListener();

        public ReleaseServer()
        {
            string release = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "release");
            foreach (string file in Directory.GetFiles(release, "*", SearchOption.AllDirectories))
                Files["/" + file.Substring(release.Length + 1).Replace('\\', '/')] = File.ReadAllBytes(file);
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    // GetContext throws once Dispose closes the listener, which lands in the catch
                    // below and ends the thread.
                    HttpListenerContext context = listener.GetContext();
                    byte[] data;
                    if (Files.TryGetValue(context.Request.Url.AbsolutePath, out data))
                    {
                        context.Response.ContentLength64 = data.Length;
                        context.Response.OutputStream.Write(data, 0, data.Length);
                    }
                    else context.Response.StatusCode = 404;
                    context.Response.Close();
                }
            }
            catch (Exception) { } // stopped
        }

        public void Dispose()
        {
            listener.Close();
        }
    }

    static class TestSupport
    {
        public static int FreePort()
        {
            // Port 0 lets the OS pick a free loopback port; stopping at once leaves it for the
            // caller to bind.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static string NewDirectory()
        {
            string dir = Path.Combine(Path.GetTempPath(), "BelmeTix" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static void WaitFor(Func<bool> condition, int seconds)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                // The condition is tried before each 100 ms sleep, so it runs at least once; past
                // the deadline the test fails.
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(100);
            }
        }

        public static string Md5(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
        }

        /// <summary>
        /// S19 firmware whose first bytes at 0x1960 are its version in ASCII
        /// </summary>
        public static byte[] S19(string version)
        {
            // The count byte 15 covers two address bytes, the version, eight filler bytes and the
            // checksum, so it matches a four-character version.
            byte[] body = new byte[] { 4 + 3 + 8, 0x19, 0x60 }.Concat(Encoding.ASCII.GetBytes(version)).Concat(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 }).ToArray();
            // Checksum is the ones' complement of the low byte of the sum of the count, address
            // and data bytes.
            string record = "S1" + BitConverter.ToString(body).Replace("-", "") + ((byte)~body.Sum(b => b)).ToString("X2");
            return Encoding.ASCII.GetBytes("S00600004844521B\r\n" + record + "\r\nS9030000FC\r\n");
        }

        public static void Zip(string zipFile, Dictionary<string, byte[]> entries)
        {
            using (ZipArchive zip = new ZipArchive(File.Create(zipFile), ZipArchiveMode.Create))
                foreach (KeyValuePair<string, byte[]> entry in entries)
                    using (Stream s = zip.CreateEntry(entry.Key).Open())
                        s.Write(entry.Value, 0, entry.Value.Length);
        }

        /// <summary>
        /// plugs in a fresh simulated device and returns a BRADEDEX_Live that has seen it come
        /// </summary>
        public static BRADEDEX_Live Connect(string serial, byte hardware, string software)
        {
            SimulatedLive.PlugIn(serial, hardware, software);
            BRADEDEX_Live live = new BRADEDEX_Live();
            ManualResetEvent entered = new ManualResetEvent(false);
            // Handlers are attached before activate so an event raised during it is not missed.
            live.ApplicationEntered += delegate { entered.Set(); };
            live.BootloaderEntered += delegate { entered.Set(); };
            live.activate();
            // Fails the test if neither event arrives within five seconds.
            Assert.True(entered.WaitOne(5000));
            return live;
        }
    }
}
