/*
 * Launches or refocuses the takeoff application from a command-line argument and copies the OrgId,
 * ProjId and BidId values it carries to the clipboard. Main checks once for a running takeoff
 * process. If one is running, its shell window is brought forward; otherwise a splash window
 * starts on its own STA thread. The ids are copied next, and the launcher file is started only
 * when nothing was running. The splash thread is a foreground thread, so the process stays alive
 * after Main returns until the splash closes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Web;
using System.Windows;

namespace TakeoffProtocolLauncher
{
    class Program
    {
        private const string TAKEOFF_PROCESS_NAME      = "takeoff";
        private const string TAKEOFF_FILE_NAME         = "TelnoZo.appref-ms";
        internal const string TAKEOFF_SHELL_PROCESS_NAME = "OCS.Atlas.Shell";
        internal const string PROJECTS_AND_BIDS_TITLE    = "RaldaNix Takeoff";
        internal const string LOGIN_WINDOW_TITLE         = "Authenticating";

        /// <summary>
        /// The clipboard calls made on this thread need an STA apartment.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // The result is read once, so the choice between focusing and showing the splash
            // agrees with the later decision to launch.
            var takeOffRunning = Process.GetProcessesByName(TAKEOFF_PROCESS_NAME).Any();
            if( takeOffRunning )
            {
                BringTakeoffToFront();
            }
            else
            {
                OpenSplashScreen();
            }
            
            CopyToClipboard(args);

            if( !takeOffRunning )
            {
                OpenTakeoff();
            }
        }

        private static void OpenSplashScreen()
        {
            var thread = new Thread(() =>
            {
                var screen = new SplashScreen();
                screen.Closed += (s, a) => screen.Dispatcher.InvokeShutdown();
                screen.Show();
                System.Windows.Threading.Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        #region Bring Takeoff To Front

        private static void BringTakeoffToFront()
        {
            // The shell is a different process from the one checked in Main; if no shell is found,
            // nothing is focused.
            var shellProc = Process.GetProcessesByName(TAKEOFF_SHELL_PROCESS_NAME).FirstOrDefault();
            if( shellProc == null ) 
            {
                return;
            }

            // The main window is matched only inside the shell's process, while the login window
            // is matched by title in any process.
            var hWnd = WindowHelper.SearchForWindow(PROJECTS_AND_BIDS_TITLE, shellProc.Id);
            if( hWnd == IntPtr.Zero )
            {
                hWnd = WindowHelper.SearchForWindow(LOGIN_WINDOW_TITLE);
            }

            if( hWnd != IntPtr.Zero )
            {
                // 9 restores a minimised window; SetForegroundWindow alone would leave it
                // minimised. Only a minimised one is restored, as 9 un-maximises a maximised one.
                if( WindowHelper.IsIconic(hWnd) )
                {
                    WindowHelper.ShowWindow(hWnd, 9);
                }
                WindowHelper.SetForegroundWindow(hWnd);
            }
        }

        #endregion

        private static void CopyToClipboard(string[] args)
        {
            if(!args.Any())
            {
                return;
            }

            var content = args[0].Split(new[] { "//" }, StringSplitOptions.RemoveEmptyEntries);
            if(content.Length < 2)
            {
                return;
            }

            // Trimming the trailing slash keeps it out of the last value, so BidId reads "3"
            // rather than "3/"; the example ends up copied as "ORGID=1&PROJECTID=2&BIDID=3".
            var queryString = HttpUtility.ParseQueryString(content[1].TrimEnd('/'));
            var org = queryString.Get("OrgId");
            var proj = queryString.Get("ProjId");
            var bid = queryString.Get("BidId");

            // All three keys must be present, otherwise the clipboard is left untouched.
            if(org == null || proj == null || bid == null)
            {
                return;
            }

            // The clipboard may be busy, try a few times to get it to copy
            int count = 0;
            // At most ten attempts are made, each failure waiting 10 ms; after ten failures the
            // copy is dropped without any error.
            while(count++ < 10)
            {
                try {
                    Clipboard.SetText("ORGID=" + org + "&PROJECTID=" + proj + "&BIDID=" + bid);
                }
                catch {
                    Thread.Sleep(10);
                    continue;
                }

                break;
            }
        }

        private static void OpenTakeoff()
        {
            // The launcher file is looked up next to this executable; if it is missing nothing is
            // started and the process exits, which also ends the splash's polling.
            string fileName= Path.Combine(AppDomain.CurrentDomain.BaseDirectory, TAKEOFF_FILE_NAME);
            if(!File.Exists(fileName))
            {
                Environment.Exit(1);
            }

            // Only the file name is set, and this process does not wait for the started one.
            var process = new Process {
                StartInfo = {
                    FileName = fileName
                }
            };
            process.Start();
        }
    }
}
