/*
 * Drives the WPF application's lifetime. Startup first buffers log events in memory and hooks
 * process-wide exception handlers. It then builds the settings and service graph, switches to the
 * real logger and replays the buffered events. Next it either shuts down or hands control to
 * ChainHostStartup, which supplies the main window. Exit releases the subscriptions and the
 * startup object before flushing the log. An unhandled exception is logged in every available way
 * and can restart the process once, passing a marker argument that stops a second restart.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using valviRel.Desktop.Shared;
using valviRel.Domain;
using valviRel.Host.Properties;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Services;
using valviRel.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.Logging;
using valviRel.SystemProvider;
using valviRel.UI;
using Valvirel.Library.Extensions;
using Microsoft.WindowsAPICodePack.Taskbar;
using Serilog;
using Serilog.Core;
using Serilog.Events;


namespace valviRel.Host
{
    public partial class App  : IDisposable
    {
        /// <summary>
        /// Static and passed by ref to the helper, so once any path has started the launcher, later
        /// crashes neither start it again nor restart the process.
        /// </summary>
        private static bool _unhandledExceptionHasRaisedLauncher;
        /// <summary>
        /// Holds the startup object and the three subscriptions below, which stay null on
        /// early-exit paths and are released together in Dispose.
        /// </summary>
        private IDisposable _startup;
        private IDisposable _appSettingsSubscription;
        private IDisposable _closeSubscription;
        private IDisposable _logCheckSubscription;

        /// <summary>
        /// Failures during startup are logged and may start the launcher before being rethrown; the
        /// bare throw keeps the original stack trace.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            try
            {
                _OnStartup(e);
            }
            catch (Exception ex)
            {
                _LogUnhandledExceptionAllAttempts(ex);
                UnhandledExceptionHelper.StartLauncherIfBrokenInstall(ex, ref _unhandledExceptionHasRaisedLauncher);
                throw;
            }
        }

        /// <summary>
        /// NoInlining keeps _OnStartup as its own frame, so stack traces of exceptions caught in
        /// OnStartup show it separately.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void _OnStartup(StartupEventArgs e)
        {
            // InMemorySink is pretty cheap but important, so starting this as early as posible means fewer things are skipped when chain is closed early
            var inMemorySink = new InMemorySink();
            // Temporary logger with only the in-memory sink at Verbose, so events from the setup
            // steps below are kept until the real logger exists.
            Log.Logger = new LoggerConfiguration()
                .WriteTo.Sink(inMemorySink, LogEventLevel.Verbose)
                .CreateLogger();

            // Assigning the property replaces the allowed protocols with TLS 1.2 only; a failure
            // is logged at Error and startup carries on.
            PerformSafe.Action(() => ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12, "Could not set TLS version", LogEventLevel.Error);

            // The handler captures e.Args so the crash path can check whether this process was
            // itself started after a crash.
            AppDomain.CurrentDomain.UnhandledException += (_, args) => _OnUnhandledException(e.Args, args.ExceptionObject as Exception);
            // Fires for every thrown exception, including ones caught later, so these are logged
            // only at Verbose.
            AppDomain.CurrentDomain.FirstChanceException += (_, args) => _OnFirstChanceException(args.Exception);

            AppDomain.CurrentDomain.AssemblyLoad += (_, args) => _OnAssemblyLoad(args);

            TaskScheduler.UnobservedTaskException += (_, args) => Log.Fatal(args.Exception, "Unobserved task exception");

            // Loads settings and builds the composition root; anything thrown here reaches the
            // catch in OnStartup.
            var chainStartupClasses = ChainStartupClasses.Create();
            var serviceProvider = chainStartupClasses.ServiceProvider;
            var systemCalls = serviceProvider.SystemCalls;
            var appSettings = chainStartupClasses.AppSettings;

            var loggingProvider = serviceProvider.LoggingProvider;
            // The returned level switch is what the settings subscription below adjusts at run
            // time.
            var (logger, logLevelSwitch) = loggingProvider.CreateLogger(appSettings.LogVerbose);

            Log.Logger = logger;

            // any logs before creating the actual logger should get written now
            inMemorySink.GetAndFlush().ForEach(x => Log.Logger.Write(x));

            // Application.Shutdown does not end this method, so the return is needed to skip
            // subscriptions, argument handling and window creation.
            if (UserPermissionsHelper.IsRunningAsSystemSafe())
            {
                Log.Information("Chain is running under system account: {Username} {ExecutingDirectory}", systemCalls.CurrentWindowsUserNameSafe(), systemCalls.ExecutingAssemblyDirectory);
                global::System.Windows.Application.Current.Shutdown();
                return;
            }

            // Each settings change is mapped to a level, and DistinctUntilChangedStruct drops
            // repeats. For example, two changes that both leave LogVerbose true update the switch
            // only once.
            _appSettingsSubscription = appSettings
                .GetObservableChanges()
                .Select(_ => appSettings.LogVerbose ? LogEventLevel.Verbose : LogEventLevel.Information)
                .DistinctUntilChangedStruct()
                .Subscribe(logLevel => logLevelSwitch.MinimumLevel = logLevel);

            // The returned subscription is kept so Dispose can stop the checks.
            _logCheckSubscription = AppStartLoggingHelper.ChainPerformStartupChecks(systemCalls, chainStartupClasses.ApplicationInfo.Version);

            var localPersistence = serviceProvider.LocalPersistence;
            var startupArgsHandler = new StartupArgsHandler(serviceProvider.CloseProcessService, systemCalls, localPersistence, serviceProvider.LoginService, appSettings);
            // The result decides the path: Shutdown ends the application, and any other value runs
            // the full startup.
            var startupResult = startupArgsHandler.ProcessStartArgs(e.Args);

            switch (startupResult)
            {
                case ChainStartResult.Shutdown:
                    global::System.Windows.Application.Current.Shutdown();
                    break;
                default:
                    var appStartHelper = new AppStartHelper(chainStartupClasses.ApplicationInfo, serviceProvider);
                    var shortcutService = new ShortcutService(systemCalls);
                    // Take(1) ends the subscription after the first close signal. ObserveOn moves
                    // the shutdown onto the UI dispatcher, because a WPF Application must be shut
                    // down from its own thread.
                    _closeSubscription = serviceProvider
                        .InterChainProcessService
                        .ObservableChainClose()
                        .Take(1)
                        .ObserveOn(serviceProvider.DesktopSchedulerProvider.Dispatcher)
                        .Subscribe(_ => global::System.Windows.Application.Current.Shutdown());

                    var startup = new ChainHostStartup(
                        systemCalls,
                        chainStartupClasses,
                        appStartHelper,
                        shortcutService,
                        serviceProvider.WebviewClearCachedDataProvider,
                        serviceProvider.GlobalHotkeyService);

                    // Stored before Startup runs, so Dispose releases it once it exists.
                    _startup = startup;
                    // The callback receives the window built by startup. It makes that window
                    // MainWindow, shows it, and only then adds the jump list.
                    startup.Startup(
                        localPersistence,
                        serviceProvider.SystemParameters,
                        wind =>
                        {
                            global::System.Windows.Application.Current.MainWindow = wind;
                            global::System.Windows.Application.Current.MainWindow?.Show();
                            _AddTaskbarJumpList();
                        });

                    break;
            }
        }

        /// <summary>
        /// Dispose runs before the flush, so anything logged while disposing is still written out.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            Dispose();
            // flush is async so can take a while
            PerformSafe.ActionNoLog(Log.CloseAndFlush);

            base.OnExit(e);
        }

        /// <summary>
        /// Null-conditional calls cover the fields left unset when startup returned early.
        /// </summary>
        public void Dispose()
        {
            _appSettingsSubscription?.Dispose();
            _closeSubscription?.Dispose();
            _logCheckSubscription?.Dispose();
            _startup?.Dispose();
        }

        /// <summary>
        /// Builds one "Actions" category with a link that starts the entry executable with the
        /// ResetScreenPosition argument; Refresh applies it to the taskbar.
        /// </summary>
        private static void _AddTaskbarJumpList()
        {
            // don't log exceptions as this code might be re-run
            PerformSafe.ActionNoLog(
                () =>
                {
                    var exeLocation = Assembly.GetEntryAssembly().Location;
                    var jumpList = JumpList.CreateJumpList();
                    var jumpListCustomCategory = new JumpListCustomCategory("Actions");
                    jumpListCustomCategory.AddJumpListItems(
                        new JumpListLink(exeLocation, "Reset Screen Position") { Arguments = "ResetScreenPosition" }
                    );
                    jumpList.AddCustomCategories(jumpListCustomCategory);
                    jumpList.Refresh();
                });
        }

        /// <summary>
        /// Order matters: log first, then decide on a restart, then dispose, then wait briefly so
        /// logging can finish.
        /// </summary>
        private void _OnUnhandledException(string[] startArgs, Exception exception)
        {
            _LogUnhandledExceptionAllAttempts(exception);

            Log.Fatal(exception, "Unhandled exception");
            var previousChainCrashedArgumentValue = "PreviousChainCrashed";

            // Short-circuiting means the launcher helper runs only if the flag is still false. A
            // restart needs no launcher start and no marker in the arguments. For example, a
            // process started with PreviousChainCrashed that crashes again is not restarted, which
            // stops a restart loop.
            var restart = !_unhandledExceptionHasRaisedLauncher
                          && !UnhandledExceptionHelper.StartLauncherIfBrokenInstall(exception, ref _unhandledExceptionHasRaisedLauncher)
                          && !startArgs.Contains(previousChainCrashedArgumentValue);

            if (restart)
            {
                // A fresh SystemCalls is used because the composition root may not exist or may be
                // broken when this runs.
                _CreateSystemCalls().RestartCurrentProcessSafe(previousChainCrashedArgumentValue);
            }

            try
            {
                // close if something goes really badly wrong and we don't notice
                // also stop the next process causing database problems
                // (but protect from out of memory exceptions etc.)
                Dispose();
                // ReSharper disable once EmptyGeneralCatchClause
            }
            catch
            {
            }

            // only log for 3 secs otherwise process might remain open
            Thread.Sleep(3000);
        }

        // This is the race condition between the chain startup and the crash it's not deterministic which will
        // get there first so we try to log every way we can
        private static void _LogUnhandledExceptionAllAttempts(Exception exception)
        {
            // The callback fills the machine identifier on the outgoing record using a new
            // SystemCalls, independent of how far startup got.
            UnhandledExceptionHelper.LogUnhandledExceptionAllAttempts(
                UnhandledExceptionHelper.ApplicationType.Chain,
                exception,
                dto => dto.MachineIdentifier = _CreateSystemCalls().GetMachineIdentifier()
            );
        }

        /// <summary>
        /// Creates a new instance on every call, outside the composition root.
        /// </summary>
        private static ISystemCalls _CreateSystemCalls() =>
            new SystemCalls();


        private void _OnFirstChanceException(Exception ex) => Log.Verbose(ex, "First chance exception");


        /// <summary>
        /// useful for debugging to see which assemblies have been loaded
        /// </summary>
        private static void _OnAssemblyLoad(AssemblyLoadEventArgs args)
        {
            // Dynamic assemblies have no file, and reading Location on them throws, so location is
            // null for them. Any other failure yields null and nothing is logged.
            var assemblyData = PerformSafe.PerformNoLog(
                () =>
                {
                    var loadedAssembly = args.LoadedAssembly;
                    return new
                    {
                        fullName = loadedAssembly.FullName,
                        location = loadedAssembly.IsDynamic ? null : loadedAssembly.Location
                    };
                }
            );

            if (assemblyData != null)
            {
                Log.Verbose("LoadedAssembly: fullName={fullName}, location={location}", assemblyData.fullName, assemblyData.location);
            }
        }
    }
}
