/*
 * Holds the application's shared state and its windows. Global keeps static references to the main
 * window and the log view, plus a capped log buffer. WriteLine, callable from any thread,
 * timestamps a message into the buffer, refreshes the log view through its dispatcher, and appends
 * the bare message to log.txt. MainWindow starts the pipe controller in its constructor and lives
 * in the tray: minimizing hides it from the taskbar, the tray icon restores it, and closing is
 * always cancelled. ProjectInstaller starts the program after installation and ends running copies
 * before uninstall.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using NotifyIcon = System.Windows.Forms.NotifyIcon;
using ValreNor.Classes.RalredorPort;

namespace ValreNor
{

    internal class Global
    {
        /// <summary>
        /// Both stay null until MainWindow.Window_Loaded assigns them; until then WriteLine fills
        /// only the buffer and the file.
        /// </summary>
        public static MainWindow mwd;
        public static Log logw;
        public static string police = "Corbel";
        public static string file = "";
        public static System.Text.StringBuilder log = new System.Text.StringBuilder("Welcome to the ValreNor \n");
        // The pipe thread, the serial event threads and the UI thread share log.
        public static readonly object logLock = new object();
        public static string version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public static void Initialize()
        {
            logw.setText(log);
            mwd.Title = GetTitle();
        }

        public static string GetTitle()
        {
            return "ValreNor " + version;
        }

        public static void WriteLine(string s)
        {
            // The "F" pattern with en-US gives the full date and long time in the same form
            // whatever the machine's culture.
            string text = DateTime.Now.ToString("F", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")) + " - " + s + "\n";
            // The buffer is capped at 30000 characters by cutting the oldest text at the start
            // before appending, so the newest lines always survive.
            int maxLength = 30000;
            lock (logLock)
            {
                if (log.Length > maxLength)
                {
                    // Example: with a 30500-character buffer, the first 500 characters are removed,
                    // then the new line is appended.
                    log = log.Remove(0, log.Length - maxLength);
                }
                log.Append(text);
            }
            // setText waits on the UI thread's dispatcher, so a background caller blocks until the
            // text box is updated.
            if (logw != null)
            {
                logw.setText(log);
            }
            // The path is relative to the current directory, only the message without its
            // timestamp is written, and any file error is ignored.
            string path = "./log.txt";
            try
            {
                if (!System.IO.File.Exists(path))
                {
                    System.IO.File.CreateText(path).Dispose();
                }
                using (System.IO.StreamWriter streamWriter = System.IO.File.AppendText(path))
                {
                    streamWriter.WriteLine(s);
                }
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Logique d'interaction pour Log.xaml
    /// </summary>
    public partial class Log
    {
        private delegate string GetText();

        /// <summary>
        /// Bound through DataContext; reads and writes go straight to Global.log.
        /// </summary>
        public System.Text.StringBuilder console_log
        {
            get
            {
                return Global.log;
            }
            set
            {
                Global.log = value;
            }
        }

        public Log()
        {
            this.DataContext = this;
            InitializeComponent();
        }

        /// <summary>
        /// Dispatcher.Invoke runs setTextboxText on the text box's thread and waits for it, which
        /// lets the pipe and serial threads call this.
        /// </summary>
        public void setText(System.Text.StringBuilder _log)
        {
            console_log = _log;
            textToWriteTxt.Dispatcher.Invoke(new GetText(setTextboxText));
        }

        private string setTextboxText()
        {
            string text;
            // The buffer is copied under logLock so a concurrent WriteLine cannot change it during
            // the copy.
            lock (Global.logLock)
                text = Global.log.ToString();
            return this.textToWriteTxt.Text = text;
        }
    }

    /// <summary>
    /// RunInstaller lets installer tools find this class; Commit and Uninstall add a start step and
    /// a stop step around the base behaviour.
    /// </summary>
    [System.ComponentModel.RunInstaller(true)]
    public class ProjectInstaller : System.Configuration.Install.Installer
    {
        // Inherit from Installer to provide the uninstall function
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);
            LaunchValreNor();
        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            KillValreNor();
            base.Uninstall(savedState);
        }

        private static void LaunchValreNor()
        {
            try
            {
                // The current directory is set to the install folder first, because log.txt, the
                // icon and the external executable are all found by relative paths. Any error is
                // ignored.
                System.IO.Directory.SetCurrentDirectory(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));
                System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\ValreNor.exe");
            }
            catch
            {
                // Ignore
            }
        }

        /// <summary>
        /// Kills every process named ValreNor and waits for each to exit before disposing it; one
        /// that has already exited or may not be ended is passed over.
        /// </summary>
        private static void KillValreNor()
        {
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("ValreNor");
            foreach (System.Diagnostics.Process process in processes)
            {
                try
                {
                    process.Kill();
                    process.WaitForExit();
                }
                catch (Exception)
                {
                }
                process.Dispose();
            }
        }
    }

    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        private readonly NotifyIcon MyNotifyIcon;

        public MainWindow()
        {
            InitializeComponent();
            // The controller is only a local, but its pipe thread keeps it reachable; that thread
            // starts here, before the window loads.
            var controller = new RalredorPortController(channelVisualiser);
            controller.LaunchOrRelaunch();
            // Falls back to a 48-pixel system application icon when Images\Black.ico cannot be
            // loaded from the current directory.
            try
            {
                MyNotifyIcon = new NotifyIcon
                {
                    Icon = new System.Drawing.Icon(@"Images\Black.ico")
                };
            }
            catch
            {
                MyNotifyIcon = new NotifyIcon
                {
                    Icon = new System.Drawing.Icon(System.Drawing.SystemIcons.Application, 48, 48),
                };
            }
            MyNotifyIcon.MouseClick += MyNotifyIcon_MouseClick;
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Global.mwd = this;
            Global.logw = log;
            Global.Initialize();
        }

        public void ShowMinimised()
        {
            // Shows the window with the tray icon as its only entry and no taskbar button.
            Show();
            MyNotifyIcon.Visible = true;
            ShowInTaskbar = false;
        }

        private void MyNotifyIcon_MouseClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            WindowState = WindowState.Normal;
            Activate();
        }



        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                ShowInTaskbar = false;
                MyNotifyIcon.BalloonTipTitle = "Minimize Sucessful";
                MyNotifyIcon.BalloonTipText = "Minimized the app ";
                MyNotifyIcon.ShowBalloonTip(400);
                MyNotifyIcon.Visible = true;
            }
            else if (WindowState == WindowState.Normal)
            {
                MyNotifyIcon.Visible = false;
                ShowInTaskbar = true;
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Closing is always cancelled, so the window's close button never ends the program.
            e.Cancel = true;
        }
    }
}
