using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

namespace cer_dialog.viewmodels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private ICommand m_closeWindowCommand;
        /// <summary>
        /// The command that Escape and the view's Close button run.
        /// </summary>
        public ICommand CloseWindowCommand
        {
            get { return m_closeWindowCommand; }
            set
            {
                m_closeWindowCommand = value;
                OnPropertyChanged();
            }
        }

        protected void OnPropertyChanged( [CallerMemberName] string propertyName = null )
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The only place where a view model touches WPF.
        /// </summary>
        protected static void CloseMainWindow()
        {
            Application.Current.MainWindow.Close();
        }
    }
}
