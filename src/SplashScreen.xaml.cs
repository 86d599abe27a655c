/*
 * Shows a splash window until the takeoff shell shows its main or login window, then gives that
 * window focus and closes. A one-shot timer checks every 300 ms and restarts itself after each
 * miss. The shell process is cached once it is found. The title constants repeat Program's values
 * and must change together with them.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Timers;

namespace TakeoffProtocolLauncher
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        const string TAKEOFF_SHELL_PROCESS_NAME = "OCS.Atlas.Shell";
        const string PROJECTS_AND_BIDS_TITLE = "RaldaNix Takeoff";
        const string LOGIN_WINDOW_TITLE = "Authenticating";

        private Timer _timer;
        private Process _takeoffProcess;

        public SplashScreen()
        {
            InitializeComponent();
            
            PositionWindowOnScreen();

            // With AutoReset off and a restart on each miss, one check never overlaps the next;
            // the handler runs on a thread-pool thread.
            _timer = new Timer { Interval = 300 };
            _timer.AutoReset = false;
            _timer.Elapsed += OnTimerElapsed;
            _timer.Start();
        }

        private void PositionWindowOnScreen()
        {
            var primaryScreen = SystemParameters.WorkArea;
            // Example: a 1920×1040 work area at 0,0 puts the window at Left 96, Top 312.
            this.Left = primaryScreen.Left + (primaryScreen.Width * 0.05);
            this.Top = primaryScreen.Top + (primaryScreen.Height * 0.3);
        }

        #region Timer

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if(_takeoffProcess == null)
            {
                _takeoffProcess = Process.GetProcessesByName(TAKEOFF_SHELL_PROCESS_NAME).FirstOrDefault();
            }

            if(_takeoffProcess == null)
            {
                _timer.Start();
                return;
            }

            var hwnd = WindowHelper.SearchForWindow(PROJECTS_AND_BIDS_TITLE, _takeoffProcess.Id);
            if (hwnd == IntPtr.Zero)
            {
                hwnd = WindowHelper.SearchForWindow(LOGIN_WINDOW_TITLE);
            }

            if(hwnd == IntPtr.Zero)
            {
                _timer.Start();
                return;
            }

            WindowHelper.SetForegroundWindow(hwnd);
            // Close has to run on the window's dispatcher thread; closing raises the Closed
            // handler, which shuts that dispatcher down and ends the splash thread.
            this.Dispatcher.Invoke(new Action(Close));
        }

        #endregion

        #region Window Events

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        #endregion
    }
}
