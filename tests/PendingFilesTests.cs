using System.IO;
using System.Linq;
using System.Threading.Tasks;
using cer_dialog;
using cer_dialog.utils;
using Newtonsoft.Json.Linq;
using Xunit;

namespace tests
{
    public class PendingFilesTests
    {
        [Fact]
        public async Task AutosendUploadsTheUserInfoAndTheFilesThatExist()
        {
            using var folder = new TestFolder();
            // Only crash.dmp and notes.txt are written, so Prepare keeps those two and logs
            // missing.log as a warning.
            string dump = Path.Combine(folder.Root, "crash.dmp");
            string notes = Path.Combine(folder.Root, "notes.txt");
            string missing = Path.Combine(folder.Root, "missing.log");
            File.WriteAllText(dump, "dump bytes");
            File.WriteAllText(notes, "notes");
            Options options = folder.ReadOptions(new JObject
            {
                ["autosend-email"] = "auto@example.com",
                ["subscription-email"] = "sub@example.com",
                ["user-comment"] = "it crashed",
                ["computer-name"] = "PC1",
                ["locale-id"] = 1031,
                ["report-id"] = 7,
                ["report-folder"] = folder.Root,
                ["upload-url"] = folder.UploadUrl,
                ["files"] = new JArray(dump, notes, missing),
            }.ToString(), out _);

            // Program's autosend branch, in its order.
            PendingFiles.Prepare(options);
            // On autosend, the "email" key takes AutosendEmail, not a typed address.
            string reportFile = UserInfoFile.Create(options.ReportFolder, options.AutosendEmail, options.SubscriptionEmail,
                                                    options.UserComment, options.ViewTestData, options.ComputerName, options.LocaleID);
            var sent = PendingFiles.Send(reportFile);
            // Wait blocks until every upload started so far has ended. The server stores each body
            // before it answers 201, so the files are on disk here.
            PendingFiles.Wait();

            Assert.True(await sent);
            // Files land under Received/7 because each PUT goes to {upload-url}/7/{file name}.
            string received = Path.Combine(folder.Received, "7");
            // Order sorts the names, since GetFiles does not promise any order. missing.log is
            // absent and userinfo.json is present.
            Assert.Equal(new[] { "crash.dmp", "notes.txt", "userinfo.json" },
                         Directory.GetFiles(received).Select(Path.GetFileName).Order());
            Assert.Equal("dump bytes", File.ReadAllText(Path.Combine(received, "crash.dmp")));
            JObject userInfo = JObject.Parse(File.ReadAllText(Path.Combine(received, "userinfo.json")));
            Assert.Equal("auto@example.com", (string)userInfo["email"]);
            Assert.Equal("sub@example.com", (string)userInfo["subscription-email"]);
            Assert.Equal("it crashed", (string)userInfo["user-comment"]);
            // view-test-data is false because the option file never sets it.
            Assert.False((bool)userInfo["view-test-data"]);
            Assert.Equal("PC1", (string)userInfo["computer-name"]);
            Assert.Equal(1031, (int)userInfo["locale-id"]);
            Assert.Contains("WARN Report file not found: " + missing, folder.ReadLog());
        }

        [Fact]
        public async Task FailedUploadsGiveFalseAndAreLogged()
        {
            using var folder = new TestFolder();
            string report = Path.Combine(folder.Root, "userinfo.json");
            File.WriteAllText(report, "{}");

            // Nothing listens at a free address.
            PendingFiles.Prepare(new Options { UploadUrl = TestFolder.FreeAddress(), ReportID = 1 });
            Assert.False(await PendingFiles.Send(report));

            // An empty UploadUrl makes Upload throw "no upload-url is set" inside its own try, so
            // this Send also gives false.
            PendingFiles.Prepare(new Options { UploadUrl = "", ReportID = 1 });
            Assert.False(await PendingFiles.Send(report));
            PendingFiles.Wait();

            string log = folder.ReadLog();
            Assert.Contains("ERROR Failed to upload " + report, log);
            // The log must hold the second failure's reason as well as the file path.
            Assert.Contains("no upload-url is set", log);
        }
    }
}
