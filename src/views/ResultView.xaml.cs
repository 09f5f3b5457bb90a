using System.ComponentModel;
using System.Windows.Controls;
using cer_dialog.viewmodels;

namespace cer_dialog.views
{
    /// <summary>
    /// Interaction logic for ResultView.xaml
    /// </summary>
    public partial class ResultView : UserControl
    {
        private readonly ResultViewModel m_model;
        private readonly SystemMenu m_systemMenu;

        public ResultView( ResultViewModel model, SystemMenu systemMenu )
        {
            m_model = model;
            m_systemMenu = systemMenu;
            DataContext = model;
            InitializeComponent();
            model.PropertyChanged += Model_PropertyChanged;
        }

        /// <summary>
        /// Once sending has ended, Close in the system menu is turned back on, on the UI thread.
        /// </summary>
        private void Model_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if (e.PropertyName == nameof(ResultViewModel.IsSending) && !m_model.IsSending)
            {
                Dispatcher.BeginInvoke(() => m_systemMenu.ToggleClose(true));
            }
        }
    }
}
