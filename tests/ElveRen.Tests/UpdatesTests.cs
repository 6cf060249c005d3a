/*
 * Tests the update check and the updater against a throwaway HTTP feed on the loopback address.
 * FeedServer serves whatever text a test puts in Files and points the UpdateUrl setting at itself,
 * so UpdatesChecker and Updater read from it. One test compares the feed's file hash with the
 * local assembly's MD5. The other drives the update window on its own UI thread, clicks Download,
 * and checks the downloaded files, the failure boxes and the log lines written meanwhile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using AutoUpdatingModule.AutoUpdate;
using AutoUpdatingModule.AutoUpdate.AutoUpdateHelper;
using Utils;
using Xunit;

namespace ElveRen.Tests
{
    public class UpdatesTests
    {
        /// <summary>
        /// Serves Files on a free 127.0.0.1 port and points the UpdateUrl setting at it until disposed.
        /// </summary>
        private sealed class FeedServer : IDisposable
        {
            private readonly HttpListener _listener = new HttpListener();
            public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
            public readonly string Url;

            public FeedServer()
            {
                // Port 0 makes the OS choose a free port; the probe is stopped so HttpListener can
                // take that same port.
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
                probe.Stop();
                _listener.Prefixes.Add(Url);
                _listener.Start();
                Task.Run(async () =>
                {
                    while (true)
                    {
                        HttpListenerContext context;
                        // GetContextAsync throws once Dispose closes the listener, which is what
                        // ends this loop.
                        try { context = await _listener.GetContextAsync(); }
                        catch (Exception) { return; }
                        string text;
                        // Paths are looked up without the leading slash, so a request for "/x"
                        // serves Files["x"]; a missing key gets a 404 with an empty body.
                        bool found = Files.TryGetValue(context.Request.Url.AbsolutePath.TrimStart('/'), out text);
                        byte[] body = Encoding.UTF8.GetBytes(found ? text : "");
                        context.Response.StatusCode = found ? 200 : 404;
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });
                Properties.Settings.Default["UpdateUrl"] = Url;
            }

            public string Feed(string hash)
            {
                // The declared sizes match the bodies the download test serves: "installer" is 9
                // bytes and "bootstrapper" is 12 in UTF-8.
                return "<RemoteFiles version=\"1.0.1\" installerUrl=\"" + Url + ConstFile.INSTALLERFILENAME + "\" bootstrapperUrl=\""
                    + Url + ConstFile.BOOTSTRAPPERFILENAME + "\" installerSize=\"9\" boostrapperSize=\"12\">"
                    + "<RemoteFile path=\"ElveRen.dll\" hash=\"" + hash + "\" /></RemoteFiles>";
            }

            public void Dispose()
            {
                _listener.Close();
            }
        }

        private static string LocalElveRenHash()
        {
            using (var md5 = MD5.Create())
            {
                var dll = new Uri(typeof(Config).Assembly.CodeBase).LocalPath;
                // Each hash byte becomes two lowercase hex digits, e.g. 0x0A gives "0a", so the
                // result has 32 characters like the dummy hash used below.
                return string.Concat(md5.ComputeHash(File.ReadAllBytes(dll)).Select(b => b.ToString("x2")));
            }
        }

        [Fact]
        public async Task LookUpForUpdatesFindsConflictsOnlyWhenTheFeedDiffersFromTheLocalFiles()
        {
            using (var server = new FeedServer())
            {
                // A hash that differs from the local assembly makes the checker report a conflict.
                server.Files[ConstFile.InfoFileName] = server.Feed("0123456789abcdef0123456789abcdef");
                var changed = await new UpdatesChecker().LookUpForUpdates();
                Assert.Equal("1.0.1", changed.Version);
                Assert.True(changed.HasConflicts);

                server.Files[ConstFile.InfoFileName] = server.Feed(LocalElveRenHash());
                var same = await new UpdatesChecker().LookUpForUpdates();
                Assert.Equal("1.0.1", same.Version);
                Assert.False(same.HasConflicts);
            }
            // The server is gone: the check fails without throwing.
            Assert.Equal("", (await new UpdatesChecker().LookUpForUpdates()).Version);
        }

        /// <summary>
        /// Runs the update window modally on its own thread and clicks Download once it shows. Waits
        /// for a failure box, closes it and keeps its title, then cancels the window as a user
        /// would. Returns those titles and whether the window's thread ended in time.
        /// </summary>
        private static List<string> Update(FeedServer server, out bool closed)
        {
            var boxes = new List<string>();
            var ui = new Thread(() =>
            {
                var updater = new Updater();
                var window = updater.DownloadConfirmationWindow;
                // Clicking on Shown, once the window is displayed, starts the download without a
                // user.
                window.Shown += (s, e) => window.Controls.OfType<Button>().First(b => b.Text == "Download").PerformClick();
                new UpdateDescriptor(new List<string> { "ElveRen.dll" }, server.Url + ConstFile.INSTALLERFILENAME,
                    server.Url + ConstFile.BOOTSTRAPPERFILENAME, "1.0.1").AskForUpdate(updater, null);
            }) { IsBackground = true };
            // WinForms windows need a single-threaded apartment; as a background thread it cannot
            // keep the test process alive if the window never closes.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Polls every 200 ms for at most 150 rounds, about 30 seconds, until the window's
            // thread has ended and a failure box has been seen.
            for (int i = 0; i < 150 && (ui.IsAlive || boxes.Count == 0); i++, Thread.Sleep(200))
                foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
                    if (open.Text == "Update is failed" || boxes.Count > 0)
                    {
                        // A box already closing or disposed is not counted again, so one failure
                        // box adds one title even if seen in several rounds.
                        if (open.Text == "Update is failed" && !open.Disposing && !open.IsDisposed) boxes.Add(open.Text);
                        // Close is queued on the form's own thread; errors, such as a form whose
                        // handle is already gone, are ignored.
                        try { open.BeginInvoke(new Action(open.Close)); } catch (Exception) { }
                    }
            closed = ui.Join(TimeSpan.FromSeconds(1));
            return boxes;
        }

        private static string LogSince(long length)
        {
            // ReadWrite sharing lets the file be opened while the logger may still hold it open.
            using (var log = new FileStream(Logger.LogFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                // Skips what the log held before the step, returning only text written since.
                log.Seek(length, SeekOrigin.Begin);
                return new StreamReader(log).ReadToEnd();
            }
        }

        [Fact]
        public void UpdaterDownloadsTheInstallerAndTheBootstrapperIntoTheTempFolderAndTriesTheBootstrapper()
        {
            using (var server = new FeedServer())
            {
                server.Files[ConstFile.InfoFileName] = server.Feed("changed");
                server.Files[ConstFile.INSTALLERFILENAME] = "installer";
                server.Files[ConstFile.BOOTSTRAPPERFILENAME] = "bootstrapper";
                // Removing old copies ensures the contents checked below come from this download.
                File.Delete(ConstFile.INSTALLERPATH);
                File.Delete(ConstFile.BOOTSTRAPPERPATH);
                // The log may not exist before the first run, in which case reading starts at its
                // beginning.
                long logLength = File.Exists(Logger.LogFile) ? new FileInfo(Logger.LogFile).Length : 0;
                bool closed;
                var boxes = Update(server, out closed);
                Assert.True(closed, "the update window did not close");
                Assert.Equal("installer", File.ReadAllText(ConstFile.INSTALLERPATH));
                Assert.Equal("bootstrapper", File.ReadAllText(ConstFile.BOOTSTRAPPERPATH));
                Assert.Contains("Starting bootstrapper", LogSince(logLength));
                // The placeholder bootstrapper is no program: the user is told that its start failed.
                Assert.Equal(new[] { "Update is failed" }, boxes);

                // A failed download stops the update before the bootstrapper, and says so. (Mono
                // runs the window's awaited steps on the first window thread, so the case that
                // needs them goes first.)
                server.Files.Remove(ConstFile.INSTALLERFILENAME);
                // Measured after the first run so only the second run's log lines are checked.
                logLength = new FileInfo(Logger.LogFile).Length;
                boxes = Update(server, out closed);
                Assert.True(closed, "the update window did not close");
                Assert.Equal(new[] { "Update is failed" }, boxes);
                Assert.DoesNotContain("Starting bootstrapper", LogSince(logLength));
            }
        }
    }
}
