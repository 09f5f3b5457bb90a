/*
 * Shows a notice in a modal window bound to the given view model, centered on its owner and kept
 * off the taskbar.
 */
using System.Windows;
using cer_dialog.viewmodels;

namespace cer_dialog.views
{
    /// <summary>
    /// Interaction logic for NoticeWindow.xaml
    /// </summary>
    public partial class NoticeWindow : Window
    {
        public NoticeWindow( NoticeWindowViewModel model )
        {
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            DataContext = model;
            InitializeComponent();
        }

        private void ButtonBase_OnClick( object sender, RoutedEventArgs e )
        {
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }
    }
}
