/*
 * Reads command-line flags at startup and builds the main window, whose constructor begins the
 * update check; the window is shown only with -showprogress.
 */
using System;
using System.Linq;
using System.Windows;

namespace DorlaDor
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                var showProgress = false;
                var startup = false;
                var logging = false;
                // Flags match exactly and case-sensitively anywhere in the argument list; with no
                // arguments all three stay false.
                if (e.Args.Length >= 1)
                {
                    if (e.Args.Contains("-showprogress"))
                    {
                        showProgress = true;
                    }
                    if (e.Args.Contains("-startup"))
                    {
                        startup = true;
                    }
                    if (e.Args.Contains("-logging"))
                    {
                        logging = true;
                    }
                }
                MainWindow wnd = new MainWindow(showProgress, startup, logging);
                // Without -showprogress the window stays hidden and appears later only if
                // RunUpdate prompts the user.
                if (showProgress)
                {
                    wnd.Show();
                }
            }
            catch (Exception ex)
            {
            }
        }

    }
}
