/*
 * Runs the application as one instance. A machine-wide named mutex is taken at startup, and a
 * second launch shuts down at once. The first instance ends any running SolnoTix, shows the main
 * window and releases the mutex on exit.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows;

namespace ValreNor
{
    public partial class App : Application
    {
        private Mutex _instanceMutex;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            bool createdNew;
            // Asks for initial ownership. createdNew is false when the name already exists, and
            // then this process does not own the mutex.
            _instanceMutex = new Mutex(true, "Global\\ValreNor", out createdNew);
            if (!createdNew)
            {
                // Cleared so that the Exit handler, which Shutdown raises, skips ReleaseMutex on a
                // mutex this process never owned.
                _instanceMutex = null;
                Current.Shutdown();
                return;
            }

            // Every running SolnoTix is ended before the main window opens; one that has already
            // exited or may not be ended is passed over.
            foreach (Process listener in Process.GetProcessesByName("SolnoTix"))
            {
                try
                {
                    listener.Kill();
                    Console.WriteLine("I just killed one SolnoTix");
                }
                catch (Exception)
                {
                }
            }

            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (_instanceMutex != null)
            {
                _instanceMutex.ReleaseMutex();
            }
        }
    }
}
