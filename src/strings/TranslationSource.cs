using System.ComponentModel;
using System.Globalization;
using System.Resources;

namespace cer_dialog.strings
{
    /// <summary>
    /// The views bind to Instance[key]. A culture with no translation falls back to the neutral
    /// (English) strings in Strings.resx.
    /// </summary>
    public class TranslationSource : INotifyPropertyChanged
    {
        private readonly ResourceManager m_resourceManager = new("cer_dialog.strings.Strings", typeof(TranslationSource).Assembly);
        private CultureInfo m_currentCulture = CultureInfo.CurrentUICulture;

        public static TranslationSource Instance { get; } = new();

        public event PropertyChangedEventHandler PropertyChanged;

        public string this[string key]
        {
            get { return m_resourceManager.GetString(key, m_currentCulture); }
        }

        /// <summary>
        /// Setting it raises PropertyChanged with an empty name, so every binding reads again.
        /// </summary>
        public CultureInfo CurrentCulture
        {
            get { return m_currentCulture; }
            set
            {
                m_currentCulture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(string.Empty));
            }
        }
    }
}
