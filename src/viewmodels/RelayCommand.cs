using System;
using System.Windows.Input;

namespace cer_dialog.viewmodels
{
    /// <summary>
    /// A command that runs a delegate and can always execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action m_execute;

        public RelayCommand( Action execute )
        {
            m_execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute( object parameter )
        {
            return true;
        }

        public void Execute( object parameter )
        {
            m_execute();
        }
    }
}
