/*
 * Runs the edit form. The constructor fills Email and Comment from the options. Send writes
 * userinfo.json with the typed values, hands the PendingFiles.Send task to the shared
 * ResultViewModel and switches MainWindowModel to the result view. PendingFiles.Prepare must
 * already have run, because Send uploads the files it kept.
 */
using System.Windows.Input;
using cer_dialog.strings;
using cer_dialog.utils;

namespace cer_dialog.viewmodels
{
    public class EditViewModel : BaseViewModel
    {
        private readonly Options m_options;
        private readonly MainWindowModel m_mainWindowModel;

        public EditViewModel( Options options, MainWindowModel mainWindowModel )
        {
            m_options = options;
            m_mainWindowModel = mainWindowModel;
            // The typed Email is written as "email", while the subscription email from the options
            // is passed along unchanged.
            Email = options.SubscriptionEmail;
            Comment = options.UserComment;
            // The notice text is read once, in the culture current at construction, and a later
            // culture change does not update it.
            NoticeWindowViewModel = new NoticeWindowViewModel(TranslationSource.Instance["SendRequired"]);
            SendCommand = new RelayCommand(Send);
            CloseWindowCommand = new RelayCommand(Close);
        }

        public string Email { get; set; }

        public string Comment { get; set; }

        public ICommand SendCommand { get; }

        public NoticeWindowViewModel NoticeWindowViewModel { get; }

        /// <summary>
        /// Writes the user's email and comment, starts the send and shows the result view.
        /// </summary>
        private void Send()
        {
            string reportFile = UserInfoFile.Create(m_options.ReportFolder, Email, m_options.SubscriptionEmail, Comment,
                                                    m_options.ViewTestData, m_options.ComputerName, m_options.LocaleID);
            // Follow runs before the view switch, so the result view first shows IsSending true
            // with the Sending message.
            m_mainWindowModel.ResultViewModel.Follow(PendingFiles.Send(reportFile));
            m_mainWindowModel.ChildView = ChildView.ResultView;
        }

        /// <summary>
        /// When sending is required the window stays open and the notice says so.
        /// </summary>
        private void Close()
        {
            // Each Close sets ShowNotice to true again, and each time it raises PropertyChanged,
            // so the notice can reappear.
            if (m_options.RequireSend)
            {
                m_mainWindowModel.ShowNotice = true;
            }
            else
            {
                CloseMainWindow();
            }
        }
    }
}
