namespace cer_dialog
{
    /// <summary>
    /// The level of a Log.Message line.
    /// </summary>
    public enum Level
    {
        Info,
        Warn,
        Error,
    }
}
