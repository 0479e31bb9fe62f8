/*
 * Runs the release sync against a Python server started from the stubs folder, which serves a
 * temporary tree. The reply of ConsumeRest is checked, and compareFiles on its nodes must list the
 * download URLs of files absent from a local tree. StartServer supplies the base URL, and Consume
 * points BASE_API at it for a single call, so each test starts its own server first.
 */
using AutoUpdate.Models;
using Elif_2._0.API;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace AutoUpdate.Tests
{
    /// <summary>
    /// Release sync against the stand-in server in stubs/, as MainWindow.SyncRelease joins it.
    /// </summary>
    public class ReleaseSyncTests
    {
        private static Process StartServer(String folder, out String baseUrl)
        {
            String dir = AppDomain.CurrentDomain.BaseDirectory;
            // Climbs from the test output folder toward the root until a folder holding
            // stubs/update_server.py is found.
            while (!File.Exists(Path.Combine(dir, "stubs", "update_server.py")))
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            ProcessStartInfo info = new ProcessStartInfo("python3", String.Format("\"{0}\" \"{1}\"", Path.Combine(dir, "stubs", "update_server.py"), folder));
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            Process server = Process.Start(info);
            // The server's first output line must be the port it listens on; the base URL is built
            // from it.
            baseUrl = "http://127.0.0.1:" + server.StandardOutput.ReadLine().Trim() + "/";
            return server;
        }

        private static Response<ObservableCollection<SyncReleaseModel>> Consume(String action, String baseApi)
        {
            // ConsumeRest posts {"action": action} as JSON to BASE_API plus guestservice; the
            // variable is set only for this call and removed in the finally.
            Environment.SetEnvironmentVariable("BASE_API", baseApi);
            try
            {
                return new ConsumingRestApp<SyncReleaseModel>().ConsumeRest(new { action = action }, "guestservice", false, null, null, true);
            }
            finally
            {
                Environment.SetEnvironmentVariable("BASE_API", null);
            }
        }

        [Fact]
        public void SyncRelease_lists_only_the_files_missing_locally()
        {
            using (WorkingFolder remote = new WorkingFolder())
            using (WorkingFolder local = new WorkingFolder())
            {
                // Remote has a.txt, my file.txt and sub1/sub2/deep.txt, while local has only my
                // file.txt and an empty sub1/sub2, so a.txt and deep.txt are the missing files.
                Directory.CreateDirectory(Path.Combine(remote.Path, "sub1", "sub2"));
                File.WriteAllText(Path.Combine(remote.Path, "a.txt"), "a");
                File.WriteAllText(Path.Combine(remote.Path, "my file.txt"), "b");
                File.WriteAllText(Path.Combine(remote.Path, "sub1", "sub2", "deep.txt"), "c");
                Directory.CreateDirectory(Path.Combine(local.Path, "sub1", "sub2"));
                File.WriteAllText(Path.Combine(local.Path, "my file.txt"), "b");

                String baseUrl;
                using (Process server = StartServer(remote.Path, out baseUrl))
                {
                    try
                    {
                        Response<ObservableCollection<SyncReleaseModel>> resp = Consume("syncrelease", baseUrl + "api/");

                        Assert.False(resp.hasErrors);
                        SyncReleaseModel root = resp.body.Single();
                        // The reply must hold a single root node, and the expected URLs are the
                        // server base plus each missing file's relative path; my file.txt exists
                        // locally and is left out.
                        Assert.Equal(new[] { baseUrl + "a.txt" }, root.compareFiles(root.files, local.Path));
                        SyncReleaseModel sub2 = root.folders.Single(x => x.folder_name == "sub1").folders.Single();
                        Assert.Equal(new[] { baseUrl + "sub1/sub2/deep.txt" }, sub2.compareFiles(sub2.files, Path.Combine(local.Path, "sub1", "sub2")));
                    }
                    finally
                    {
                        // Kill sits in the finally so a failed assertion does not leave the Python
                        // process running.
                        server.Kill();
                    }
                }
            }
        }

        [Fact]
        public void ConsumeRest_reports_a_rejected_action_or_an_unreachable_server_as_errors()
        {
            using (WorkingFolder remote = new WorkingFolder())
            {
                String baseUrl;
                using (Process server = StartServer(remote.Path, out baseUrl))
                {
                    try
                    {
                        // Any action other than syncrelease must come back with hasErrors set.
                        Assert.True(Consume("other", baseUrl + "api/").hasErrors);
                    }
                    finally
                    {
                        server.Kill();
                        // WaitForExit ensures the port is closed before the next call, which then
                        // reaches no server and must return hasErrors instead of throwing.
                        server.WaitForExit();
                    }
                }
                Assert.True(Consume("syncrelease", baseUrl + "api/").hasErrors);
            }
        }
    }
}
