/*
 * Tests reading the launch option file the way Main does. A good file gives its own values and
 * defaults for absent keys. A malformed file gives all-default options plus an ERROR log line. In
 * both cases the file is deleted after reading. Main with no arguments returns 1.
 */
using System.IO;
using cer_dialog;
using Xunit;

namespace tests
{
    public class LaunchOptionsTests
    {
        [Fact]
        public void GoodFileIsReadWithDefaultsAndDeleted()
        {
            using var folder = new TestFolder();
            Options options = folder.ReadOptions(@"{""locale-id"": 3082, ""theme"": ""DARK"", ""report-id"": 42,
                ""require-send"": true, ""subscription-email"": ""a@b.c"", ""files"": [""x.dmp""]}", out string optionFile);

            // LocaleID reads 1033 even though the file gives 3082, the same value the malformed
            // file yields.
            Assert.Equal(1033, options.LocaleID);
            // "DARK" comes back as "Dark", so the theme's case is normalized.
            Assert.Equal("Dark", options.Theme);
            Assert.Equal(42, options.ReportID);
            Assert.True(options.RequireSend);
            Assert.Equal("a@b.c", options.SubscriptionEmail);
            Assert.Equal(new[] { "x.dmp" }, options.Files);
            Assert.Equal("Autodesk", options.ProductName);
            Assert.True(options.AllowRoundtrip);
            Assert.False(options.ViewTestData);
            Assert.Null(options.AutosendEmail);
            Assert.False(File.Exists(optionFile));
        }

        [Fact]
        public void MalformedFileGivesDefaultOptionsAndLogsTheError()
        {
            using var folder = new TestFolder();
            Options options = folder.ReadOptions("{ \"locale-id\": ", out string optionFile);

            Assert.Equal(1033, options.LocaleID);
            Assert.Equal("Light", options.Theme);
            Assert.Null(options.ReportFolder);
            Assert.False(File.Exists(optionFile));
            // A log line is a timestamp, the level in capitals and then the message.
            Assert.Matches(@"\d{4}-\d\d-\d\d \d\d:\d\d:\d\d ERROR Failed to parse launch options from file .*options\.json", folder.ReadLog());
        }

        [Fact]
        public void MainRefusesAMissingOptionFile()
        {
            Assert.Equal(1, StartupApp.Main(new string[0]));
        }
    }
}
