/*
 * Starts the launcher. After process-wide setup, it passes the start arguments to
 * Program.ProcessStartArgs along with four callbacks; each callback opens one kind of window,
 * either the repair/uninstall window or a single-button prompt. The static _exitCode is shared by
 * every path (startup result, worker threads, button callbacks, window close), and OnExit copies
 * it to the process exit code. Repair and uninstall work runs on a background thread that reports
 * progress to the window through its Dispatcher. A window closing, or startup that shows no
 * window, ends in _Shutdown.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using valviRel.ServiceLayer.Services;
using Timer = System.Timers.Timer;

namespace valviRel.Launcher
{
    public partial class App
    {
        /// <summary>
        /// Last recorded result, written from the UI thread and from worker threads. A null value,
        /// or a null Code as in LaunchedCallBack, leaves the process exit code unchanged.
        /// </summary>
        private static ExitCode? _exitCode;
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Only logs the exception and does not keep the process alive. The null-conditionals
            // keep a non-Exception object from throwing inside the handler.
            AppDomain.CurrentDomain.UnhandledException += (sender, eventArgs) =>
            {
                var exception = eventArgs?.ExceptionObject as Exception;
                var str = exception?.ToString();
                Program.LogError($"Unhandled Exception\n{str}");
            };
            _SetSecurityProtocolSafe();
            Program.TryUpdateLogFilePathFromFile();
            // Set by whichever callback ProcessStartArgs invokes. If it stays false there is
            // nothing to show, so the app shuts down at once instead of running with no window.
            var windowCreated = false;
            // Null args become an empty array. In order, the four lambdas open the user-launched
            // repair/uninstall window, the .NET window, the administrator-permission prompt and
            // the broken-install prompt.
            var exitCode = Program.ProcessStartArgs(
                e?.Args ?? new string[]{},
                (fnRepair, fnUninstall, eagerlyRunRepair) =>
                {
                    windowCreated = true;
                    _RunUserLaunchedWindow(fnRepair, fnUninstall, eagerlyRunRepair);
                },
                callBack =>
                {
                    windowCreated = true;
                    _CreateWindowWithButtonCallBack(act => new DotNetWindow(act), callBack);
                },
                callBack =>
                {
                    windowCreated = true;
                    _CreateWindowWithButtonCallBack(act => new SingleButtonWindow(act, 
                        "Valvirel Desktop needs administrator permissions to perform an update.", 
                        "After you press continue, please click Yes on the next dialog.",
                        "Continue"), callBack);
                },
                callBack =>
                {
                    windowCreated = true;
                    _CreateWindowWithButtonCallBack(act => new SingleButtonWindow(act,
                        "It looks like an Valvirel component has encountered a problem.",
                        "Please press 'Repair' to do a clean re-install of valviRel.",
                        "Repair"), () =>
                    {
                        // Logs the click, then returns the wrapped callback's exit code so
                        // _CreateWindowWithButtonCallBack stores it.
                        Program.LogInformationServer("Broken Install: User Clicked Repair");
                        return callBack();
                    });
                });
            _exitCode = exitCode;
            if (!windowCreated)
            {
                _Shutdown();
            }
        }

        /// <summary>
        /// Leaves ApplicationExitCode at its default when no result was recorded or when the result
        /// has no numeric code, e.g. LaunchedCallBack.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            if (_exitCode == null)
            {
                return;
            }

            if (_exitCode.Value.Code == null)
            {
                return;
            }

            e.ApplicationExitCode = _exitCode.Value.Code.Value;
        }

        /// <summary>
        /// Common exit path: deletes the launcher if it runs from a temp location, then shuts the
        /// application down, which leads to OnExit.
        /// </summary>
        private static void _Shutdown()
        {
            Program.DeleteLauncherIfRunningInTempLocation();
            Current.Shutdown();
        }
        
        /// <summary>
        /// window and thread are locals captured by the lambdas below. window is assigned by the
        /// constructor call before any lambda can run, and thread holds the most recently started
        /// worker so that closing the window can stop it.
        /// </summary>
        private static void _RunUserLaunchedWindow(Func<UrlEnvironment, Action<string>, ExitCode> fnRepair, Func<Action<string>, ExitCode> fnUninstall, bool eagerlyRunRepair)
        {
            if (_LogAndExitIfRunningAsSystem())
            {
                return;
            }
            UserLaunchedWindow window = null;
            Thread thread = null;
            // Re-reads the installed products on the UI thread. A null brush keeps the current
            // text colour; green after repair and red after uninstall show which action finished
            // last.
            Action<SolidColorBrush> fnRefreshInstalledProducts = brush =>
            {
                _OnDispatcher(window, w =>
                {
                    var installedProducts = Program.GetInstalledProducts();
                    w.InstalledComponentsHeader.Text = installedProducts.Any() ? "Installed components:" : "Currently no installed components";
                    w.InstalledComponentsDetails.Text = _ToBulletPoints(installedProducts);
                    if (brush != null)
                    {
                        w.InstalledComponentsDetails.Foreground = brush;
                    }
                    
                });
            };

            Action<UrlEnvironment> fnRepairWithContext = env =>
            {
                thread = _CreateThreadAndPerformAction("Repair Valvirel", act => fnRepair(env, act), () => window, w => w.RepairButtonText, (w, success) =>
                {
                    if (success)
                    {
                        // Switch this off post successful because its very annoying
                        w.Topmost = false;
                    }
                    fnRefreshInstalledProducts(Brushes.Green);
                });
            };
            
            window = new UserLaunchedWindow(
                Program.IsProductionBuild(),
                fnRepairWithContext, 
                () => { thread = _CreateThreadAndPerformAction("Uninstall Valvirel", fnUninstall, () => window, w => w.UninstallButtonText, (w, success) => fnRefreshInstalledProducts(Brushes.Red)); }, 
                () => window.Close());
            // Closing counts as an action once any worker has started, so ClosedWindowNoAction is
            // recorded only when no repair or uninstall ran. Any running worker is stopped first.
            _RegisterCloseAndShow(window, () => thread != null, () => _KillThreadRoutine(thread));
            // Fills the list now, then refreshes it every 1000 ms from timer threads;
            // _OnDispatcher moves each refresh onto the UI thread.
            _RunImmediateAndTimerWith(() => fnRefreshInstalledProducts(null), 1000);
            if (eagerlyRunRepair)
            {
                // Starts a Default-environment repair immediately, the same as pressing Repair.
                fnRepairWithContext(UrlEnvironment.Default);
            }
        }

        /// <summary>
        /// Disables all buttons and shows Running on the chosen button's text, then runs fnPerform
        /// on a new thread and returns that thread. Progress and the final update are posted
        /// through the Dispatcher, so the worker never touches controls directly.
        /// </summary>
        private static Thread _CreateThreadAndPerformAction(string buttonText, Func<Action<string>, ExitCode> fnPerform, Func<UserLaunchedWindow> fnGetWindow,
            Func<UserLaunchedWindow, TextBlock> fnGetTextBlock, Action<UserLaunchedWindow, bool> fnPostComplete)
        {
            // Set Disabled
            var window = fnGetWindow();
            _SetWindowItemsEnabled(window, fnGetTextBlock, false, "Running");
            var t = new Thread(() =>
            {
                var exitCode = fnPerform(prog => _OnDispatcher(window, w => w.Progress.Text = prog));
                _exitCode = exitCode;
                _OnDispatcher(window, w =>
                {
                    // ExitCode is a struct, so Equals compares Code values and only 0 counts as
                    // success. On failure the last progress message stays visible.
                    var success = exitCode.Equals(ExitCode.Success);
                    if (success)
                    {
                        w.Progress.Text = null;
                    }
                    _SetWindowItemsEnabled(w, fnGetTextBlock, true, buttonText);
                    fnPostComplete(w, success);
                });
            });
            t.Start();
            return t;
        }
        
        /// <summary>
        /// The button's action hides the window, stores the result of callBack and shuts the app
        /// down.
        /// </summary>
        private static void _CreateWindowWithButtonCallBack<T>(Func<Action, T> fnCreate, Func<ExitCode> callBack) where T: Window
        {
            if (_LogAndExitIfRunningAsSystem())
            {
                return;
            }
            T window = null;
            // Lazy makes repeated clicks reuse the first run instead of calling callBack again.
            // IsValueCreated also tells the close handler whether the button was used.
            var lazyRun = new Lazy<bool>(() =>
            {
                (window as Window)?.Hide();
                _exitCode = callBack();
                _Shutdown();
                return true;
            });
            window = fnCreate(() => _ = lazyRun.Value);
            _RegisterCloseAndShow(window, () => lazyRun.IsValueCreated, () => { });
        }

        /// <summary>
        /// If the process runs as System, this logs, shuts down and returns true, so the caller
        /// creates no window. Otherwise it returns false and does nothing else.
        /// </summary>
        private static bool _LogAndExitIfRunningAsSystem()
        {
            if (!Program.IsRunningAsSystem())
            {
                return false;
            }
            Program.LogError("Launcher running as System attempted to run UI");
            _Shutdown();
            return true;
        }
        
        /// <summary>
        /// Hooks Closed before showing the window. The handler runs onClosing, records
        /// ClosedWindowNoAction unless fnUserPressedContinue reports an action, and then shuts
        /// down, so closing any of these windows ends the app.
        /// </summary>
        private static void _RegisterCloseAndShow<T>(T window, Func<bool> fnUserPressedContinue, Action onClosing) where T : Window
        {
            // Show
            window.Closed += (sender, eventArgs) => 
            {
                onClosing?.Invoke();
                if (!fnUserPressedContinue())
                {
                    _exitCode = ExitCode.ClosedWindowNoAction;
                }

                _Shutdown();
            };
            window.Show();
        }

        /// <summary>
        /// Puts each item on its own line behind a dash: {"A","B"} gives "- A" and "- B" joined by
        /// a newline. An empty array gives an empty string.
        /// </summary>
        private static string _ToBulletPoints(string[] items)
        {
            return string.Join("\n", items.Select(x => $"- {x}"));
        } 
        
        /// <summary>
        /// BeginInvoke queues the action on the window's UI thread and returns without waiting, so
        /// timer and worker threads never block here.
        /// </summary>
        private static void _OnDispatcher<T>(T window, Action<T> act) where T : Window
        {
            window.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                act(window);
            }));
        }

        /// <summary>
        /// Replaces the enabled protocols with TLS 1.2 only. If the platform rejects that value,
        /// the exception is swallowed and startup continues.
        /// </summary>
        private static void _SetSecurityProtocolSafe()
        {
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }
            catch
            {
                // can fail on xp and this still app still works
            }
        }

        private static void _SetWindowItemsEnabled(UserLaunchedWindow w, Func<UserLaunchedWindow, TextBlock> fnGetTextBlock, bool isEnabled, string text)
        {
            w.AllButtons.ForEach(b => b.IsEnabled = isEnabled);
            fnGetTextBlock(w).Text = text;
        }
        
        /// <summary>
        /// Interrupt lets a thread that is blocked in a wait or sleep end by exception. The code
        /// then waits through Program.PerformWorkOnLoop for the thread to stop being alive, and
        /// calls Abort only if that returns false.
        /// </summary>
        private static void _KillThreadRoutine(Thread thread)
        {
            if (thread == null)
            {
                return;
            }

            // May exit gracefully
            Program.PerformSafe(thread.Interrupt, "Interupt Thread");
            
            // Otherwise
            var yes = Program.PerformWorkOnLoop(100, 2000, () => !thread.IsAlive, () => { });
            if (yes)
            {
                return;
            }
            Program.PerformSafe(thread.Abort, "Abort Thread");
        }
        
        /// <summary>
        /// Runs the action once on the caller's thread, then repeatedly on a System.Timers.Timer
        /// whose Elapsed handlers run on thread-pool threads.
        /// </summary>
        private static void _RunImmediateAndTimerWith(Action action, int intervalMs)
        {
            action();
            var timer = new Timer(intervalMs);
            timer.Elapsed += (o, args) => action();
            timer.AutoReset = true;
            timer.Enabled = true;
        }
    }
}
