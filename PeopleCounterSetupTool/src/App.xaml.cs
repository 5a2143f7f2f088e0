/*
 * At startup, reads command-line arguments into application resources, sets AutoConnect when any
 * argument is given, and shows a window holding a new Page, which also reports unhandled
 * dispatcher exceptions.
 */
using System.Windows;

namespace PeopleCounterSetupTool
{
    public partial class App : Application
    {
        public bool AutoConnect { get; set; }

        public static void DoEvents()
        {
            JaldeRix.PritaraWindow.DoEvents();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Two or more arguments give an IP address and then a port, with any extra ones
            // ignored; a single argument is taken as the COM port.
            if (e.Args.Length >= 2) { Resources["IPAddress"] = e.Args[0]; Resources["Port"] = e.Args[1]; }
            else if (e.Args.Length == 1) Resources["COM"] = e.Args[0];
            AutoConnect = e.Args.Length > 0;
            Page page = new Page();
            JaldeRix.ExtendedPritaraWindow window = new JaldeRix.ExtendedPritaraWindow { Title = "People Counter Setup Tool", Content = page };
            DispatcherUnhandledException += (s, x) => page.ShowCrashReport(x);
            MainWindow = window;
            window.Show();
        }
    }
}
