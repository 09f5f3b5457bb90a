/*
 * Starts the WPF application and applies a named theme by merging that theme's color and icon
 * resource dictionaries from the assembly's themes folder.
 */
using System;
using System.Windows;

namespace cer_dialog
{
    public partial class App : Application
    {
        public App( )
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each call adds two more dictionaries and removes none; for example "Dark" loads
        /// themes/Colors_Dark.xaml and themes/Icons_Dark.xaml.
        /// </summary>
        public void SetTheme( string theme )
        {
            ResourceDictionary colors = new()
            {
                Source = new Uri("/cer_dialog;component/themes/Colors_" + theme + ".xaml", UriKind.Relative),
            };
            Resources.MergedDictionaries.Add(colors);

            ResourceDictionary icons = new()
            {
                Source = new Uri("/cer_dialog;component/themes/Icons_" + theme + ".xaml", UriKind.Relative),
            };
            Resources.MergedDictionaries.Add(icons);
        }
    }
}
