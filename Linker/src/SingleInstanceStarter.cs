/*
 * Starts the tray application once per named mutex. The process that takes the mutex runs
 * FrmTrayBar, or exits with code 6 if it was given a start or close request argument. A plain
 * launch that finds the mutex held posts a message to the running window. A close request posts
 * WM_CLOSE to the windows of processes with the application's name.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

using LinkerUtil;

using Linker.Forms;

static class SingleInstanceStarter
{
    private const int WM_CLOSE = 0x0010;
    private const int WM_USER = 0x0400;

    /// <summary>
    /// Set only in the branch that owns the mutex, and null in the other paths.
    /// </summary>
    public static FrmTrayBar MainForm;

    [System.Runtime.InteropServices.DllImport("User32.Dll", SetLastError = true)]
    public static extern int PostMessage(int hWnd, int Msg, int wParam, int lParam);

    [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
    public static extern int FindWindowA(string lpClassName, string lpWindowName);

    /// <summary>
    /// The main entry point for the application.
    /// </summary>
    [STAThread]
    private static void Main()
    {
        bool mutexCreated = false;
        string[] args = Environment.GetCommandLineArgs();

        Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
        Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(Application_ThreadException);
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);

        using (Mutex mutex = new Mutex(false, AppMsgs.MutexName))
        {
            try
            {
                try
                {
                    // Waits up to one second so that a copy still shutting down can release the
                    // mutex. Any other exception leaves mutexCreated false.
                    mutexCreated = mutex.WaitOne(1000, false);
                }
                catch (AbandonedMutexException)
                {
                    // A copy that ended without releasing the mutex leaves it to this one.
                    mutexCreated = true;
                }
                catch { }

                if (mutexCreated)
                {
                    // args holds the executable path first and compares exactly, while the close
                    // loop below lowercases each argument. So only a lowercase RequestClose value
                    // matches in both places.
                    if (args.Contains(AppMsgs.RequestStart) || args.Contains(AppMsgs.RequestClose))
                        Environment.Exit(6);
                    else
                    {
                        MainForm = new FrmTrayBar();
                        Application.Run(MainForm);
                    }
                }
                else if (!args.Contains(AppMsgs.RequestStart) && !args.Contains(AppMsgs.RequestClose))
                {
                    try
                    {
                        IntPtr hWnd = (IntPtr)FindWindowA(null, ApplicationMessages.ApplicationShortName);
                        // Posts an application-defined message (0x401) to the window titled
                        // ApplicationShortName. Failures are ignored.
                        PostMessage((int)hWnd, WM_USER + 1, 0, 0);
                    }
                    catch { }
                }
                else
                {
                    foreach (string arg in args)
                    {
                        if (arg.ToLower() == AppMsgs.RequestClose)
                        {
                            foreach (var proc in Process.GetProcessesByName(GeneralAppMsgs.ProcessName))
                            {
                                // This process has no window on this path, so its empty title
                                // skips it. Each match gets WM_CLOSE, a 500 ms pause, WM_CLOSE to
                                // the short-name window, then up to 500 ms to exit.
                                if (proc.MainWindowTitle.Length > 1)
                                {
                                    IntPtr hWnd = (IntPtr)FindWindowA(null, proc.MainWindowTitle);
                                    PostMessage((int)hWnd, WM_CLOSE, 0, 0);
                                    Thread.Sleep(500);
                                    hWnd = (IntPtr)FindWindowA(null, ApplicationMessages.ApplicationShortName);
                                    PostMessage((int)hWnd, WM_CLOSE, 0, 0);
                                    proc.WaitForExit(500);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // ReleaseMutex throws if the thread doesn't own the mutex, hence this check. An
                // abandoned mutex that was taken counts as owned.
                if (mutexCreated)
                    mutex.ReleaseMutex();
            }
        }
    }

    private static void Application_ThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
    {
        // Handling ThreadException replaces the default error dialog: the exception is logged and
        // the message loop goes on.
        LogManager.GetInstance().SaveLogException(e.Exception);
    }

    private static void Application_ApplicationExit(object sender, EventArgs e)
    {
    }
}
