namespace cer_dialog.viewmodels
{
    /// <summary>
    /// The view that MainWindow shows.
    /// </summary>
    public enum ChildView
    {
        EditView,
        ResultView,
    }
}
