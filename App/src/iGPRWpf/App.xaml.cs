/*
 * Handles WPF startup: stores the command-line arguments in a static list for later reads, tries
 * to create a shortcut while ignoring any failure, and registers a handler that shows each
 * unhandled exception's details in a message box.
 */
namespace iGPRWpf
{
    using static global::App.NotificationManager;
    using System;
    using System.Collections.Generic;
    using System.Windows;                

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static List<string> Arguments = new List<string>();

        private void Application_Startup(object sender, StartupEventArgs e)
        {

            Arguments.AddRange(e.Args);

            try
            {
                ShortCutCreator.TryCreateShortcut("iGPR", "iGPR");

            }
            catch (Exception)
            {
            }
            
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler((eSender, ex) =>
            {
                MessageBox.Show(ex.ExceptionObject.ToString());
                return;
            });
        }

    }
}
