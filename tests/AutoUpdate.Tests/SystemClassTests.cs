/*
 * Exercises SystemClass statics and its barcode reader: loading and reloading the settings file,
 * the release sync cache, timer-driven barcode reading, certificate lookup and deletion, starting
 * a program, reading an id from a config file under XDG_CONFIG_HOME, and the Windows version from
 * the registry. Most tests run inside a WorkingFolder because SystemClass uses paths relative to
 * the working folder, such as UpdateConfig.xml. Tests that change machine-wide state (the data
 * folder, the certificate store, the registry, an environment variable) undo it in a finally
 * block.
 */
using AutoUpdate.Models;
using Elif_2._0.Core;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Input;
using System.Windows.Threading;
using System.Xml.Serialization;
using Xunit;

namespace AutoUpdate.Tests
{
    public class SystemClassTests
    {
        // Self-signed; Mono prints its subject as O=Test, SN=K91234567A, CN=AutoUpdate Test.
        private const String TEST_CERTIFICATE = @"-----BEGIN CERTIFICATE-----
MIIB1DCCAXmgAwIBAgIUCOSfiuubhDjd+O+T20by4DGeL9EwCgYIKoZIzj0EAwIw
PjEYMBYGA1UEAwwPQXV0b1VwZGF0ZSBUZXN0MRMwEQYDVQQEDApLOTEyMzQ1NjdB
MQ0wCwYDVQQKDARUZXN0MCAXDTI2MTIxMzEyNTM0MVoYDzIxMjYxMTE5MTI1MzQx
WjA+MRgwFgYDVQQDDA9BdXRvVXBkYXRlIFRlc3QxEzARBgNVBAQMCks5MTIzNDU2
N0ExDTALBgNVBAoMBFRlc3QwWTATBgcqhkjOPQIBBggqhkjOPQMBBwNCAASkCtfD
6uCwazsnRGY/DBQZ0GpOJto10zKUEhdZzK4p5v7wO+4f/ej7sxwxSJpHAnqWpEeb
9WPIzCJJAUJxv+88o1MwUTAdBgNVHQ4EFgQU2IOFuzcQEhL9zFo30rhr1G8qjG0w
HwYDVR0jBBgwFoAU2IOFuzcQEhL9zFo30rhr1G8qjG0wDwYDVR0TAQH/BAUwAwEB
/zAKBggqhkjOPQQDAgNJADBGAiEA1ISKWJ33tL2MRwW5AIuBJNsNA4rYD71AQIf7
bpvKqZkCIQD8n7USuuhVm7WOOC629SmImMBtFFN1Ydok3MW5NHR/rQ==
-----END CERTIFICATE-----";

        [Fact]
        public void LoadSettingsUpdate_writes_the_defaults_then_reads_an_edited_file_into_SETTINGS()
        {
            using (WorkingFolder folder = new WorkingFolder())
            {
                // SETTINGS is reset to fresh defaults, and with no UpdateConfig.xml in the empty
                // working folder, the first load writes those defaults to the file.
                SystemClass.SETTINGS = new UpdateConfig();
                SystemClass.LoadSettingsUpdate();
                Assert.Contains(new UpdateConfig().URL_Update, File.ReadAllText("UpdateConfig.xml"));
                Assert.Contains("<URL_Update>https://", File.ReadAllText("UpdateConfig.xml"));

                // The Replace must match the default Process_ToKill text exactly; if that default
                // changes, nothing is replaced and the reload check fails.
                File.WriteAllText("UpdateConfig.xml", File.ReadAllText("UpdateConfig.xml").Replace("<Process_ToKill>Elif 2.0<", "<Process_ToKill>Other<"));
                SystemClass.LoadSettingsUpdate();
                Assert.Equal("Other", SystemClass.SETTINGS.Process_ToKill);
            }
        }

        [Fact]
        public void SaveReleaseSynCache_writes_the_local_tree_on_a_fresh_install()
        {
            using (WorkingFolder folder = new WorkingFolder())
            {
                Directory.CreateDirectory(Path.Combine(folder.Path, "sub"));
                File.WriteAllText(Path.Combine(folder.Path, "sub", "a.txt"), "a");
                // Removing the data folder makes the save run as on a fresh install; the finally
                // deletes the folder again.
                if (Directory.Exists(SystemClass.PATH_ELIF_DATA_FOLDER))
                    Directory.Delete(SystemClass.PATH_ELIF_DATA_FOLDER, true);
                try
                {
                    // LoadLocalFilesDB turns the folder into one root node, and the assertions on
                    // folder_name and path require absolute paths in the cache file read back as
                    // XML.
                    SystemClass.SaveReleaseSynCache(new List<SyncReleaseModel> { SystemClass.LoadLocalFilesDB(folder.Path) });

                    using (StreamReader reader = new StreamReader(SystemClass.PATH_SYNC_REPORTS_CACHE))
                    {
                        List<SyncReleaseModel> cache = (List<SyncReleaseModel>)new XmlSerializer(typeof(List<SyncReleaseModel>)).Deserialize(reader);
                        SyncReleaseModel sub = cache.Single().folders.Single();
                        Assert.Equal(Path.Combine(folder.Path, "sub"), sub.folder_name);
                        Assert.Equal(Path.Combine(folder.Path, "sub", "a.txt"), sub.files.Single().path);
                    }
                }
                finally
                {
                    Directory.Delete(SystemClass.PATH_ELIF_DATA_FOLDER, true);
                }
            }
        }

        private static List<String> Scan(params Key[] keys)
        {
            List<String> codes = new List<String>();
            // Each scan uses a new reader, so no buffered keys or running timers carry over from
            // an earlier sequence.
            SystemClass reader = new SystemClass();
            reader.InitBarcodeReader();
            reader.BarcodeRead += (sender, code) => codes.Add(code);
            foreach (Key key in keys)
                reader.ReadBarcode(key);

            // Runs the dispatcher until both reader timers (200 and 400 ms) have fired.
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherTimer stop = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(600) };
            // The timer stops itself before ending the frame, so PushFrame returns once and no
            // later tick fires.
            stop.Tick += (sender, e) => { stop.Stop(); frame.Continue = false; };
            stop.Start();
            Dispatcher.PushFrame(frame);
            return codes;
        }

        [Fact]
        public void Barcode_reader_hands_on_fast_keys_and_ignores_typing_on_the_keypad()
        {
            // Digits followed by Return give one code made of those digits; a single keypad key in
            // the sequence makes the reader hand on nothing.
            Assert.Equal(new[] { "123" }, Scan(Key.D1, Key.D2, Key.D3, Key.Return));
            Assert.Empty(Scan(Key.D1, Key.NumPad2, Key.D3, Key.Return));
        }

        [Fact]
        public void Certificate_with_the_NUIS_is_found_then_deleted()
        {
            X509Certificate2 cert = new X509Certificate2(Encoding.ASCII.GetBytes(TEST_CERTIFICATE));
            X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadWrite);
            // The certificate is added to the current user's personal store, where the lookup by
            // K91234567A must find it.
            store.Add(cert);
            store.Close();
            try
            {
                // Exactly one match, this certificate, is expected; after DeleteCertificates,
                // either null or a list without it is accepted.
                Assert.Equal(new[] { cert.Thumbprint }, SystemClass.GetInstalledCertificates("K91234567A").Select(x => x.Thumbprint));
                Assert.True(SystemClass.DeleteCertificates(cert));
                List<X509Certificate2> left = SystemClass.GetInstalledCertificates("K91234567A");
                Assert.True(left == null || !left.Any(x => x.Thumbprint == cert.Thumbprint));
            }
            finally
            {
                // The certificate is removed again whatever the assertions did, so the store ends
                // as it began.
                store.Open(OpenFlags.ReadWrite);
                store.Remove(cert);
                store.Close();
            }
        }

        [Fact]
        public void StartProcess_runs_the_program()
        {
            using (WorkingFolder folder = new WorkingFolder())
            {
                String script = Path.Combine(folder.Path, "start.sh");
                // The script creates started next to itself; because it sits in the working
                // folder, File.Exists("started") finds the file there.
                File.WriteAllText(script, "#!/bin/sh\ntouch \"$(dirname \"$0\")/started\"\n");
                Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();

                SystemClass.StartProcess(script);

                // Polls up to 50 times 100 ms, five seconds in all, for the started program to
                // create the file.
                for (int i = 0; i < 50 && !File.Exists("started"); i++)
                    Thread.Sleep(100);
                Assert.True(File.Exists("started"));
            }
        }

        [Fact]
        public void RustDeskId_reads_the_first_line_of_its_config_or_gives_the_placeholder()
        {
            using (WorkingFolder folder = new WorkingFolder())
            {
                String previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder.Path);
                try
                {
                    // With XDG_CONFIG_HOME pointing at an empty folder there is no config file, so
                    // the placeholder comes back. Once the file exists, the id is returned without
                    // its quotes, and the property reads the file again on each get.
                    Assert.Equal("000 000 000", SystemClass.RustDeskId);
                    Directory.CreateDirectory(Path.Combine(folder.Path, "RustDesk", "config"));
                    File.WriteAllText(Path.Combine(folder.Path, "RustDesk", "config", "RustDesk.toml"), "id = '123456789'\nkey = 'x'\n");
                    Assert.Equal("123456789", SystemClass.RustDeskId);
                }
                finally
                {
                    // Restores the earlier value; when it was null, setting null removes the
                    // variable.
                    Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
                }
            }
        }

        [Fact]
        public void Windows_version_is_read_from_the_registry()
        {
            const String keyName = @"SOFTWARE\Wow6432Node\Microsoft\Windows NT\CurrentVersion";
            // Wow6432Node is removed again when the test made it.
            Boolean created;
            // Records whether Wow6432Node was missing, because CreateSubKey below would create it
            // and the cleanup must then delete the whole tree.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node"))
                created = key == null;
            Object previous;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName))
            {
                previous = key.GetValue("ProductName");
                // GetVersionLong must return this ProductName, and this value must make
                // isWindows10 true.
                key.SetValue("ProductName", "Windows 10 Pro");
            }
            try
            {
                Assert.Equal("Windows 10 Pro", SystemClass.GetVersionLong());
                Assert.True(SystemClass.isWindows10);
            }
            finally
            {
                if (created)
                {
                    Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Wow6432Node");
                }
                else
                {
                    using (RegistryKey key = Registry.LocalMachine.CreateSubKey(keyName))
                    {
                        // Puts back the earlier ProductName, or deletes the one the test added if
                        // none existed before.
                        if (previous != null)
                            key.SetValue("ProductName", previous);
                        else
                            key.DeleteValue("ProductName");
                    }
                }
            }
        }
    }
}
