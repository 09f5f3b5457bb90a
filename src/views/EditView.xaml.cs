/*
 * Shows the edit form bound to the EditViewModel it is given, which becomes its DataContext before
 * the XAML loads.
 */
using System.Windows.Controls;
using cer_dialog.viewmodels;

namespace cer_dialog.views
{
    /// <summary>
    /// Interaction logic for EditView.xaml
    /// </summary>
    public partial class EditView : UserControl
    {
        public EditView( EditViewModel model )
        {
            DataContext = model;
            InitializeComponent();
        }
    }
}
