/*
 * Checks version reading: GetCurrentVersion with info.json and its cache in
 * SystemClass.CurrentVersion, VersionModel.Compare, and the getters that read the versions of
 * Fiscalization.dll, the main exe and AutoUpdate.exe in the working folder. Tests that use the
 * static caches clear them first.
 */
using Elif_2._0.Core;
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using UpdateManager.Models;
using Xunit;

namespace AutoUpdate.Tests
{
    public class VersionTests
    {
        [Fact]
        public void GetCurrentVersion_reads_info_json_and_keeps_it_until_a_reload()
        {
            using (WorkingFolder folder = new WorkingFolder())
            {
                // Clearing the cache forces a read; with no info.json the result is v1.0.0.0.
                SystemClass.CurrentVersion = null;
                Assert.Equal("v1.0.0.0", SystemClass.GetCurrentVersion().ToString());

                File.WriteAllText("info.json", "{\"Major\":2,\"Minor\":3,\"Build\":4}");
                Assert.Equal("v2.3.4.0", SystemClass.GetCurrentVersion().ToString());

                // After a read the version stays cached, so the edited file is ignored until
                // GetCurrentVersion(true) reloads it; fields missing from the file come back as 0.
                File.WriteAllText("info.json", "{\"Major\":3}");
                Assert.Equal("v2.3.4.0", SystemClass.GetCurrentVersion().ToString());
                Assert.Equal("v3.0.0.0", SystemClass.GetCurrentVersion(true).ToString());
                SystemClass.CurrentVersion = null;
            }
        }

        [Fact]
        public void Compare_tells_whether_the_other_version_is_greater_lower_or_equal()
        {
            VersionModel local = new VersionModel { Major = 2, Minor = 3, Build = 4 };
            // Compare rates the argument against 2.3.4: 2.4.0 is GREATER because Minor decides
            // before Build, 1.9.9 is LOWER because Major decides first, and a Revision of 1 alone
            // makes the argument GREATER.
            Assert.Equal(VersionModel.VERSION_COMPARE.GREATER, local.Compare(new VersionModel { Major = 2, Minor = 4, Build = 0 }));
            Assert.Equal(VersionModel.VERSION_COMPARE.LOWER, local.Compare(new VersionModel { Major = 2, Minor = 3, Build = 3 }));
            Assert.Equal(VersionModel.VERSION_COMPARE.LOWER, local.Compare(new VersionModel { Major = 1, Minor = 9, Build = 9 }));
            Assert.Equal(VersionModel.VERSION_COMPARE.GREATER, local.Compare(new VersionModel { Major = 2, Minor = 3, Build = 4, Revision = 1 }));
            Assert.Equal(VersionModel.VERSION_COMPARE.EQUAL, local.Compare(new VersionModel { Major = 2, Minor = 3, Build = 4 }));
        }

        // Writes an empty assembly of the given name and version into the working folder.
        private static void WriteAssembly(String name, String fileName, Version version)
        {
            // Save access with the current directory writes the file into the test's working
            // folder; the module named after the file gives Save something to write.
            AssemblyBuilder builder = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name) { Version = version }, AssemblyBuilderAccess.Save, Environment.CurrentDirectory);
            builder.DefineDynamicModule(name, fileName);
            builder.Save(fileName);
        }

        [Fact]
        public void Assembly_versions_are_read_from_the_working_folder()
        {
            using (WorkingFolder folder = new WorkingFolder())
            {
                // Empty strings clear the cached versions, and the later assertions show that the
                // files are read once they exist.
                SystemClass._auVersion = SystemClass._dllVersion = SystemClass._exeVersion = "";
                Assert.Equal("", SystemClass.GetDLLNativeVersion());

                WriteAssembly("Fiscalization", "Fiscalization.dll", new Version(4, 9, 1, 0));
                WriteAssembly("Elif 2.0", "Elif 2.0.exe", new Version(2, 0, 7, 1));
                // A copy of the assembly holding SystemClass acts as AutoUpdate.exe, so its own
                // version is the expected value.
                File.Copy(typeof(SystemClass).Assembly.Location, "AutoUpdate.exe");

                Assert.Equal("4.9.1.0", SystemClass.GetDLLNativeVersion());
                Assert.True(SystemClass.ValidateFiscalizationLibVersion());
                Assert.Equal("2.0.7.1", SystemClass.GetEXENativeVersion());
                Assert.Equal(typeof(SystemClass).Assembly.GetName().Version.ToString(), SystemClass.GetAutoUpdateCurrentVersion());
            }
        }
    }
}
