/*
 * Detects whether another copy of the program is already running by trying to create a named,
 * initially owned system mutex, and can bring that other copy's main window to the front. The
 * mutex is held for the object's lifetime and released by Dispose or, failing that, by the
 * finalizer.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace callaTor
{
    public class SingleProgramInstance : IDisposable
    {
        const int SW_RESTORE = 9;
        Mutex _processSync;
        bool _owned;

        [DllImport("user32.dll")]
        static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        static extern bool IsIconic(IntPtr hWnd);

        public SingleProgramInstance(string identifier)
        {
            try
            {
                // _owned is true only when this call created the mutex and so holds it; if the
                // mutex already existed, another process made it. Any exception here also counts
                // as not owning it.
                _processSync = new Mutex(true, identifier, out _owned);
            }
            catch
            {
                _owned = false;
            }
        }

        ~SingleProgramInstance()
        {
            Release();
        }

        public bool IsSingleInstance { get { return _owned; } }

        public void RaiseOtherProcess()
        {
            Process cur = Process.GetCurrentProcess();
            string an = Assembly.GetExecutingAssembly().GetName().Name;
            foreach (Process p in Process.GetProcessesByName(an))
            {
                if (cur.Id != p.Id)
                {
                    IntPtr hWnd = p.MainWindowHandle;

                    // A minimized window is restored first, because bringing it to the foreground
                    // alone would leave it iconic.
                    if (IsIconic(hWnd))
                        ShowWindowAsync(hWnd, SW_RESTORE);

                    SetForegroundWindow(hWnd);
                    break;
                }
            }
        }

        void Release()
        {
            if (_owned)
            {
                _processSync.ReleaseMutex();
                _owned = false;
            }
        }

        public void Dispose()
        {
            Release();
            // The handle is closed too; it is null only when the constructor failed to make it.
            if (_processSync != null)
                _processSync.Close();
            GC.SuppressFinalize(this);
        }
    }
}
