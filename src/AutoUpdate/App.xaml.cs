/*
 * Captures the command-line arguments at startup into a static field, which the main window reads
 * for an update URL override.
 */
using System;
using System.Windows;

namespace AutoUpdate
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static String[] args;
        protected override void OnStartup(StartupEventArgs e)
        {
            App.args = e.Args;
            base.OnStartup(e);
        }
    }
}
