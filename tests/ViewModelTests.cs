using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using cer_dialog;
using cer_dialog.utils;
using cer_dialog.viewmodels;
using Newtonsoft.Json.Linq;
using Xunit;

namespace tests
{
    public class ViewModelTests
    {
        /// <summary>
        /// Reads the options and prepares the files as Main does before it builds MainWindow.
        /// </summary>
        private static MainWindowModel CreateModel( TestFolder folder, bool requireSend, string uploadUrl )
        {
            // crash.dmp must exist before Prepare runs, or Prepare would drop it as a missing
            // file.
            string dump = Path.Combine(folder.Root, "crash.dmp");
            File.WriteAllText(dump, "dump bytes");
            Options options = folder.ReadOptions(new JObject
            {
                ["subscription-email"] = "sub@example.com",
                ["report-id"] = 9,
                ["report-folder"] = folder.Root,
                ["upload-url"] = uploadUrl,
                ["require-send"] = requireSend,
                ["files"] = new JArray(dump),
            }.ToString(), out _);
            // Prepare runs before the model is built, because EditViewModel.Send and
            // UploadUsageAnalytics upload through the static state it sets.
            PendingFiles.Prepare(options);
            return new MainWindowModel(options);
        }

        private static string[] ReceivedFiles( TestFolder folder )
        {
            string received = Path.Combine(folder.Received, "9");
            // The server creates folder 9 only when it stores a PUT, so a missing folder means
            // nothing arrived and gives an empty array.
            return Directory.Exists(received) ? Directory.GetFiles(received).Select(Path.GetFileName).Order().ToArray() : new string[0];
        }

        /// <summary>
        /// Runs the edit view's Send and waits until the result view stops sending.
        /// </summary>
        private static void SendAndWait( MainWindowModel model )
        {
            // The handler is attached before Execute, so the change of IsSending to false can't be
            // missed. Follow's first change sets IsSending to true, which the check ignores.
            var sendingEnded = new ManualResetEventSlim();
            model.ResultViewModel.PropertyChanged += ( sender, e ) =>
            {
                if (e.PropertyName == nameof(ResultViewModel.IsSending) && !model.ResultViewModel.IsSending)
                    sendingEnded.Set();
            };
            model.EditViewModel.SendCommand.Execute(null);
            // Send switches the view at once, before any upload has ended.
            Assert.Equal(ChildView.ResultView, model.ChildView);
            // Follow sets Message before IsSending, so once this returns true the final message is
            // already in place. It gives false after 10 seconds.
            Assert.True(sendingEnded.Wait(10000));
        }

        [Fact]
        public void SendUploadsTheTypedEmailAndCommentAndShowsTheResult()
        {
            using var folder = new TestFolder();
            MainWindowModel model = CreateModel(folder, false, folder.UploadUrl);
            // Email starts as the subscription email from the options.
            Assert.Equal("sub@example.com", model.EditViewModel.Email);

            model.EditViewModel.Email = "user@example.com";
            model.EditViewModel.Comment = "clicked save";
            SendAndWait(model);

            Assert.Equal("The report was sent. Thank you.", model.ResultViewModel.Message);
            // Only crash.dmp and userinfo.json arrive; no usage.json is uploaded, because
            // UploadUsageAnalytics is never called.
            Assert.Equal(new[] { "crash.dmp", "userinfo.json" }, ReceivedFiles(folder));
            JObject userInfo = JObject.Parse(File.ReadAllText(Path.Combine(folder.Received, "9", "userinfo.json")));
            Assert.Equal("user@example.com", (string)userInfo["email"]);
            Assert.Equal("clicked save", (string)userInfo["user-comment"]);
        }

        [Fact]
        public void FailedSendShowsThatTheReportWasNotSent()
        {
            using var folder = new TestFolder();
            // A free address has no listener, so every upload gives false and Follow shows the
            // NotSent text.
            MainWindowModel model = CreateModel(folder, false, TestFolder.FreeAddress());

            SendAndWait(model);

            Assert.Equal("The report could not be sent.", model.ResultViewModel.Message);
        }

        [Fact]
        public void CloseWhenSendIsRequiredShowsTheNotice()
        {
            using var folder = new TestFolder();
            MainWindowModel model = CreateModel(folder, true, folder.UploadUrl);
            var changed = new List<string>();
            model.PropertyChanged += ( sender, e ) => changed.Add(e.PropertyName);

            // Closing twice gives two ShowNotice changes, because the setter raises
            // PropertyChanged on every true, even when the value is already true.
            model.EditViewModel.CloseWindowCommand.Execute(null);
            model.EditViewModel.CloseWindowCommand.Execute(null);
            // Close starts no uploads. Wait returns once the uploads started so far have ended,
            // and then the empty folder proves that nothing was sent.
            PendingFiles.Wait();

            Assert.Equal(new[] { nameof(MainWindowModel.ShowNotice), nameof(MainWindowModel.ShowNotice) }, changed);
            Assert.Equal("The report must be sent before this window can be closed.", model.EditViewModel.NoticeWindowViewModel.Message);
            Assert.Empty(ReceivedFiles(folder));
        }

        [Fact]
        public void ClosingWithoutSendingUploadsOnlyTheUsage()
        {
            using var folder = new TestFolder();
            MainWindowModel model = CreateModel(folder, false, folder.UploadUrl);

            // ChildView is still EditView here, so report-sent is false. Upload sends only
            // usage.json, not the prepared crash.dmp.
            model.UploadUsageAnalytics();
            PendingFiles.Wait();

            Assert.Equal(new[] { "usage.json" }, ReceivedFiles(folder));
            JObject usage = JObject.Parse(File.ReadAllText(Path.Combine(folder.Received, "9", "usage.json")));
            // report-id is stored from the long ReportID, so it is read back as a long.
            Assert.Equal(9, (long)usage["report-id"]);
            Assert.False((bool)usage["report-sent"]);
        }
    }
}
