/*
 * Hosts the dialog's main window, which swaps between an edit view and a result view in one panel
 * as the model's ChildView property changes. The model is the data context. The window follows the
 * model's PropertyChanged events to switch views or show a modal notice, and queues each of these
 * on its dispatcher. Usage analytics are uploaded when the window closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using cer_dialog.viewmodels;
using cer_dialog.views;

namespace cer_dialog
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private readonly MainWindowModel m_model;
        private readonly EditView m_editView;
        private readonly ResultView m_resultView;
        private readonly SystemMenu m_systemMenu;
        private bool m_disableSysMenuClose;

        public MainWindow( Options options )
        {
            // DataContext is set before InitializeComponent, so the bindings in the XAML already
            // have the model when the elements are built.
            m_model = new MainWindowModel(options);
            DataContext = m_model;

            InitializeComponent();

            m_systemMenu = new SystemMenu(this);

            m_editView = new EditView(m_model.EditViewModel);
            m_resultView = new ResultView(m_model.ResultViewModel, m_systemMenu);
            // When a send is required, the Close item of the system menu is disabled once the
            // window has loaded.
            m_disableSysMenuClose = options.RequireSend;

            m_model.PropertyChanged += Model_PropertyChanged;

            // Topmost is on only until the first render, which brings the window in front of other
            // windows without pinning it there.
            Topmost = true;
            ContentRendered += MainWindow_ContentRendered;
            Closed += MainWindow_Closed;

            Loaded += MainWindow_Loaded;
            ShowContentView(m_editView);
        }

        private void MainWindow_Closed( object sender, EventArgs e )
        {
            m_model.UploadUsageAnalytics();
        }

        private void MainWindow_Loaded( object sender, RoutedEventArgs e )
        {
            if (m_disableSysMenuClose)
                m_systemMenu.ToggleClose(false);
        }

        private void MainWindow_ContentRendered( object sender, EventArgs e )
        {
            Topmost = false;
        }

        private void Model_PropertyChanged( object sender, PropertyChangedEventArgs e )
        {
            if (e.PropertyName == nameof(MainWindowModel.ChildView))
            {
                // BeginInvoke queues the switch on the window's dispatcher, so the change can be
                // raised from any thread.
                Dispatcher.BeginInvoke(() =>
                {
                    switch (m_model.ChildView)
                    {
                        case ChildView.EditView:
                            ShowContentView(m_editView);
                            break;
                        case ChildView.ResultView:
                            ShowContentView(m_resultView);
                            break;
                    }
                });
            }
            else if (e.PropertyName == nameof(MainWindowModel.ShowNotice))
            {
                Dispatcher.BeginInvoke(() =>
                {
                    ShowNoticeWindow(m_model.EditViewModel.NoticeWindowViewModel);
                });
            }
        }

        private void ShowContentView( UserControl contentView )
        {
            if (contentView == null)
                return;

            m_mainArea.Children.Clear();
            m_mainArea.Children.Add(contentView);
            if (contentView.DataContext is BaseViewModel vm)
            {
                // The window's close command follows the view being shown, so closing runs that
                // view model's logic.
                m_model.CloseWindowCommand = vm.CloseWindowCommand;
            }
        }

        private bool? ShowNoticeWindow( NoticeWindowViewModel viewModel )
        {
            return new NoticeWindow(viewModel)
            {
                Owner = this,
            }.ShowDialog();
        }
    }
}
