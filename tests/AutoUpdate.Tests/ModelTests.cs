/*
 * Checks model behaviour the program relies on: which property-change events VersionModel and
 * BaseModelPropertyChanged raise, the JSON names of ModelExtra, and helper output for dates, UTF-8
 * XML and the report URL.
 */
using Elif_2._0.API;
using Elif_2._0.Core;
using Elif_2._0.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UpdateManager.Models;
using Xunit;

namespace AutoUpdate.Tests
{
    public class ModelTests
    {
        [Fact]
        public void Models_notify_changes_and_print_as_the_program_expects()
        {
            VersionModel version = new VersionModel();
            List<String> changed = new List<String>();
            version.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // The expected list has no Major, so assigning 1 on a fresh model raises nothing, and
            // repeating Revision = 4 must raise nothing because the value is unchanged.
            version.Major = 1;
            version.Minor = 2;
            version.Build = 3;
            version.Revision = 4;
            version.Revision = 4;
            Assert.Equal(new[] { "Minor", "Build", "Revision" }, changed);
            Assert.Equal("v1.2.3.4", version.ToString());

            BaseModelPropertyChanged model = new BaseModelPropertyChanged();
            model.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            // Called with no argument, the event carries an empty property name; the shared list
            // makes it the last entry.
            model.NotifyPropertyChanged();
            Assert.Equal("", changed[changed.Count - 1]);

            String json = JsonConvert.SerializeObject(new ModelExtra { is_locked = true });
            Assert.Contains("\"is_locked\":true", json);
            Assert.DoesNotContain("v_is_locked", json);
        }

        [Fact]
        public void Helpers_format_dates_xml_and_addresses()
        {
            // The 42 ms are dropped and the clock fields are kept with no time-zone shift, while
            // the kind becomes Local.
            DateTime formatted = SystemClass.FormatDateTime(new DateTime(2024, 3, 5, 14, 7, 9, 42, DateTimeKind.Utc));
            Assert.Equal(new DateTime(2024, 3, 5, 14, 7, 9), formatted);
            Assert.Equal(DateTimeKind.Local, formatted.Kind);

            using (SystemClass.Utf8StringWriter writer = new SystemClass.Utf8StringWriter())
            {
                new XmlSerializer(typeof(FileToUpdate)).Serialize(writer, new FileToUpdate { FileName = "a.dll" });
                Assert.Contains("encoding=\"utf-8\"", writer.ToString());
            }

            Environment.SetEnvironmentVariable("BASE_API", "http://127.0.0.1:1/api/");
            try
            {
                // The expected value is BASE_API with reports/ appended; the finally removes the
                // variable so later tests see no override.
                Assert.Equal("http://127.0.0.1:1/api/reports/", Configuration.BASE_API_REPORT);
            }
            finally
            {
                Environment.SetEnvironmentVariable("BASE_API", null);
            }
        }
    }
}
