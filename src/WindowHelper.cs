/*
 * Finds a top-level window by title prefix, optionally limited to one process, and exposes the
 * user32 calls used to restore and focus it. SearchForWindow pins a list with a GCHandle and
 * passes it through EnumWindows' lParam so EnumProc can add each handle to it. It then scans the
 * collected handles in enumeration order and returns the first match, or IntPtr.Zero when none
 * matches.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Collections.Generic;

namespace TakeoffProtocolLauncher
{
    public static class WindowHelper
    {
        [DllImport("user32.Dll", EntryPoint = "EnumWindows")]
        private static extern int EnumWindows(EnumWindowsCallbackDelegate callback, System.IntPtr lParam);

        [DllImport("User32.Dll", EntryPoint = "GetWindowText")]
        private static extern void GetWindowText(System.IntPtr hWnd, StringBuilder lpString, int nMaxCount);

        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId", SetLastError = true)]
        private static extern uint GetWindowThreadProcessId(System.IntPtr hWnd, out uint lpdwProcessId);

        [DllImport("user32.dll", EntryPoint = "SetForegroundWindow")]
        public static extern bool SetForegroundWindow(System.IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        public static extern bool ShowWindow(System.IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll", EntryPoint = "IsIconic")]
        public static extern bool IsIconic(System.IntPtr hWnd);

        public static System.IntPtr SearchForWindow(string windowTitle, int processId = 0)
        {
            // Loop through all windows, use EnumProc to save them all off in handles ref variable.
            var handles = new List<System.IntPtr>();
            // The GCHandle lets the managed list travel as an IntPtr; EnumWindows calls back
            // synchronously, so freeing the handle in finally once the call returns is enough.
            var listHandle = GCHandle.Alloc(handles);
            try
            {
                EnumWindows(EnumProc, (System.IntPtr)listHandle);
            }
            finally
            {
                listHandle.Free();
            }

            // For each window, find a title match that matches the process Id. 
            foreach (var hwnd in handles)
            {
                // Titles are read up to 1023 characters, and windows with no title are skipped.
                var title = new StringBuilder(1024);
                GetWindowText(hwnd, title, title.Capacity);
                // Matching is by prefix, so "Authenticating..." matches "Authenticating"; a
                // processId of 0 accepts a window from any process.
                if(title.Length != 0 && title.ToString().StartsWith(windowTitle)) {
                    if (processId == 0) {
                        return hwnd;
                    }

                    // check the process id
                    uint windowProcessId;
                    GetWindowThreadProcessId(hwnd, out windowProcessId);
                    if(windowProcessId == processId) {
                        return hwnd;
                    }
                }
            }
            return System.IntPtr.Zero;
        }

        private static bool EnumProc(System.IntPtr hWnd, System.IntPtr lParam)
        {
            ((List<System.IntPtr>)((GCHandle)lParam).Target).Add(hWnd);
            // Returning true keeps the enumeration going over every top-level window.
            return true;
        }

        private delegate bool EnumWindowsCallbackDelegate(System.IntPtr hwnd, System.IntPtr lParam);
    }
}
