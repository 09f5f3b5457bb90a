/*
 * Holds a notice text that is fixed once the model is constructed.
 */
namespace cer_dialog.viewmodels
{
    public class NoticeWindowViewModel : BaseViewModel
    {
        public NoticeWindowViewModel( string message )
        {
            Message = message;
        }

        public string Message { get; }
    }
}
