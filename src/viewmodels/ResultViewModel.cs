using System.Threading.Tasks;
using cer_dialog.strings;

namespace cer_dialog.viewmodels
{
    public class ResultViewModel : BaseViewModel
    {
        private bool m_isSending;
        private string m_message;

        public ResultViewModel()
        {
            CloseWindowCommand = new RelayCommand(CloseMainWindow);
        }

        public bool IsSending
        {
            get { return m_isSending; }
            private set
            {
                m_isSending = value;
                OnPropertyChanged();
            }
        }

        public string Message
        {
            get { return m_message; }
            private set
            {
                m_message = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shows the send as running, then its result. The result is set on the worker thread
        /// that ends the send, the message before IsSending.
        /// </summary>
        public void Follow( Task<bool> send )
        {
            IsSending = true;
            Message = TranslationSource.Instance["Sending"];
            send.ContinueWith(sent =>
            {
                Message = TranslationSource.Instance[sent.Result ? "Sent" : "NotSent"];
                IsSending = false;
            });
        }
    }
}
