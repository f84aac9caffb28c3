/*
 * Boots the WPF updater process. OnStartup wraps _OnStartup so a startup exception is logged, may
 * start the launcher, and is then rethrown. _OnStartup buffers early log events in memory, builds
 * every service through the nested CompositionRoot, swaps in the configured Serilog logger and
 * replays the buffer. It then runs admin-only install checks and exits early under the system
 * account or when start-argument handling returns Shutdown; otherwise it hands
 * UpdaterApplicationOnStartup a callback that creates the main window and tray icon. The root and
 * both subscriptions are fields so OnExit and the unhandled-exception handler release them through
 * one _Dispose.
 */
using Valvirel.Library.Extensions;
using Valvirel.Desktop.PublicDto;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Logging;
using valviRel.ServiceLayer.Services;
using valviRel.Shared;
using valviRel.Shared.Constants;
using valviRel.Shared.Logging;
using valviRel.UI;
using valviRel.Updater.Services;
using Serilog;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ContextMenu = System.Windows.Forms.ContextMenu;

namespace valviRel.Updater
{
	public partial class App
	{
		/// <summary>
		/// Passed by ref from both the startup catch and the AppDomain handler, so the helper reads
		/// and updates one shared flag whichever path reports the exception.
		/// </summary>
		private static bool _unhandledExceptionHasRaisedLauncher;

		/// <summary>
		/// Disposing this flushes the API client and then disposes every IDisposable service that
		/// Buildup created.
		/// </summary>
		private IDisposable _compositionRoot;
		private IDisposable _closeSubscription;
		private IDisposable _unsupportedVersionSubscription;

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			try
			{
				// The real work sits in a separate non-inlined method, so this catch covers all of
				// it, including failures while the Serilog types are loaded.
				_OnStartup(e);
			}
			catch (Exception ex)
			{
				_LogUnhandledExceptionAllAttempts(ex);
				UnhandledExceptionHelper.StartLauncherIfBrokenInstall(ex, ref _unhandledExceptionHasRaisedLauncher);
				// Rethrown after logging so the startup failure still reaches the runtime instead
				// of leaving a half-started app running.
				throw;
			}
		}

		// Seems that the serilog types are being inlined into OnStartup

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void _OnStartup(StartupEventArgs e)
		{
			// Collects events logged before the composition root exists; they are written into the
			// configured logger once it has been created.
			var inMemorySink = new InMemorySink();

			//Setup early logger without compositionRoot
			Log.Logger = new LoggerConfiguration()
				.WriteTo.Sink(inMemorySink)
				.CreateLogger();

			PerformSafe.Action(() =>
				{
					// Applies TLS 1.2 to ServicePointManager-based web requests created after this
					// point, so it must run before any service makes a call.
					ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
				},
				"Could not set TLS version");

			// UI Events
			AppDomain.CurrentDomain.UnhandledException += (sender, args) => _OnUnhandledException(args.ExceptionObject as Exception);
			// Unobserved task exceptions are only logged. Unlike the AppDomain handler, they do
			// not start the launcher or dispose anything.
			System.Threading.Tasks.TaskScheduler.UnobservedTaskException += (sender, args) =>
			{
				Log.Fatal(args.Exception, "Unobserved task exception");
			};

			// Composition root for all app classes
			var rootClasses = CompositionRoot.Buildup();
			// Stored immediately so _Dispose can release the services even if a later startup step
			// throws.
			_compositionRoot = rootClasses;

			//Replace early with configured logger
			Log.Logger = rootClasses.LoggingProvider.CreateLogger(rootClasses.AppSettings.LogVerbose).Item1;
			// Item1 of the returned tuple is the logger. Replaying the buffer here keeps events
			// from the TLS step and earlier in the final log.
			inMemorySink.GetAndFlush().ForEach(x => Log.Logger.Write(x));

			var systemCalls = rootClasses.SystemCalls;
			// Runs before the system-account check, so the admin checks and launcher starts happen
			// even on a run that then shuts down.
			_PerformStartupAdminOperations(systemCalls, rootClasses.LocalPersistence, rootClasses.UpdaterService);

			if (UserPermissionsHelper.IsRunningAsSystemSafe())
			{
				Log.Information("Updater is running under system account: {Username} {ExecutingDirectory}",
					systemCalls.CurrentWindowsUserNameSafe(), systemCalls.ExecutingAssemblyDirectory);

				// A system-account run only logs who and where it is, then exits without UI or
				// tray icon.
				Current.Shutdown();
				return;
			}
			AppStartLoggingHelper.UpdaterPerformStartupChecks(systemCalls, UpdaterApplicationInfo.GetApplicationVersion());

			var installedChain = UpdaterHelpers.GetInstalledChainPath(systemCalls);

			// The installed chain path may be null here; it is reported as-is.
			rootClasses.MachineReportingService.ReportMachineState(installedChain);

			// Update the environment, log whether startup works etc.
			switch (UpdaterApplicationOnStartup.HandleStartArgsAndOtherProcesses(rootClasses.CloseProcessService, systemCalls, e.Args))
			{
				case UpdaterStartResult.Shutdown:
					Log.Verbose("Did not start Updater. Args: {args}", string.Join(", ", e.Args));
					Current.Shutdown();
					return;

				// Take(1) acts on the first close request only. ObserveOn moves Shutdown onto the
				// dispatcher thread, because the request arrives on another thread and WPF
				// shutdown must run on the UI thread.
				case UpdaterStartResult.Continue:

					// If a close request is given (i.e. by the Launcher), close Updater
					_closeSubscription = rootClasses.InterChainProcessService.ObservableUpdaterClose()
						.Take(1)
						.ObserveOn(rootClasses.DesktopSchedulerProvider.Dispatcher)
						.Subscribe(_ => Current.Shutdown());

					// UpdaterApplicationOnStartup gets Current.Shutdown as its exit action. It
					// calls fnBeginUpdateRoutine with whether to show the installer UI, and only
					// then are the window and tray icon created.
					var updaterApplicationOnStartup = //
						new UpdaterApplicationOnStartup(
							                            systemCalls,
							                            rootClasses.LocalPersistence,
							                            rootClasses.UpdaterService,
							                            rootClasses.ShortcutService,
							                            e.Args,
							                            Current.Shutdown,
							                            fnBeginUpdateRoutine: shouldLaunchInstallerUi =>
							                            {
								                            // Initial run is forced when either start-argument
								                            // check on e holds, so asking for the UI also forces
								                            // the initial run.
								                            var forceRunInit = UpdaterApplicationOnStartup.ShouldForceRunInitial(e) || 
								                                               UpdaterApplicationOnStartup.ShouldLaunchUserInterface(e);

								                            _CreateMainWindowBeginRoutine(rootClasses, shouldLaunchInstallerUi, forceRunInit);
						                            });
					updaterApplicationOnStartup.BeginUpdateProcess();

					break;

				default:
					// An UpdaterStartResult value not handled above fails startup through
					// OnStartup's catch.
					throw new ArgumentOutOfRangeException();
			}
		}

		protected override void OnExit(ExitEventArgs e)
		{
			// Releases subscriptions, services and the logger before WPF finishes exiting.
			_Dispose();
			base.OnExit(e);
		}

		private void _Dispose()
		{
			// Subscriptions go first so no close or version callback reaches services after they
			// are disposed. The logger is flushed last so anything logged during disposal is kept.
			_closeSubscription?.Dispose();
			_unsupportedVersionSubscription?.Dispose();

			_compositionRoot?.Dispose();

			PerformSafe.ActionNoLog(Log.CloseAndFlush);
		}

		/// <summary>
		/// Handler for AppDomain.UnhandledException. It logs through the helper and through
		/// Serilog, may start the launcher, releases resources, then waits before the process ends.
		/// </summary>
		private void _OnUnhandledException(Exception exception)
		{
			_LogUnhandledExceptionAllAttempts(exception);

			Log.Fatal(exception, "Unhandled exception");

			UnhandledExceptionHelper.StartLauncherIfBrokenInstall(exception, ref _unhandledExceptionHasRaisedLauncher);

			try
			{
				_Dispose();
			}
			catch
			{
				// ignored
			}

			// Set a delay so this process's exception.exe is visible under exec stack top within Sysinternal ProcDump
			Thread.Sleep(3000);
		}

		/// <summary>
		/// Static and builds its own SystemCalls, so it works even when the exception came before
		/// the composition root existed.
		/// </summary>
		private static void _LogUnhandledExceptionAllAttempts(Exception exception)
		{
			void _SetMachineIdentifier(DesktopLogData logData)
			{
				// Set MachineIdentifier since we need it for configuring Sentry tags
				logData.MachineIdentifier = _CreateSystemCalls().GetMachineIdentifier();
			}

			// The local function is a callback, so the helper's log data gets MachineIdentifier
			// set before it is sent.
			UnhandledExceptionHelper.LogUnhandledExceptionAllAttempts(UnhandledExceptionHelper.ApplicationType.Updater,
				exception,
				_SetMachineIdentifier);
		}

		private static ISystemCalls _CreateSystemCalls()
		{
			return new SystemCalls();
		}

		private static void _PerformStartupAdminOperations(
			ISystemCalls systemCalls, //
			ILocalPersistenceShared localPersistence, //
			IUpdaterService updaterService)
		{
			// Every check below needs admin rights. Without them this returns at once.
			if (!systemCalls.IsRunningAsAdmin())
			{
				return;
			}

			// The whole block runs under one PerformSafe action with the message "Startup Admin
			// Operations".
			PerformSafe.Action(() =>
			{
				var path = UpdaterHelpers.GetInstalledChainPath(systemCalls);
				var valviRelUpdaterData = UpdaterInstallLocationHelper.GetValviRelUpdaterFilePathData(systemCalls);
				
				if (path != null)
				{
					// A found chain path marks the chain as installed for any user of the machine.
					localPersistence.SetAnyUserHasInstalledChain();
				}
				localPersistence.PropogateAltatecDetails();
                UpdaterStartupRegistryHelper.WriteUpdaterToStartupRegistryAndCommonStartupFolder( //
                    systemCalls, //
                    updaterService, //
                    () => { });

                // Each missing install (user chain, per-user updater, machine updater) starts its
                // own launcher with that product's failed-install argument, so up to three
                // launcher processes can start.
                if (path == null)
                {
                    systemCalls.StartValvirelLauncherProcessSafe("valviRel.Launcher.exe", $"{LauncherConstants.FailedInstallArg(ValvirelProduct.CurrentUserChain)}");
                }

                if (!valviRelUpdaterData.IsInstalledAtLocalLevel)
                {
                    systemCalls.StartValvirelLauncherProcessSafe("valviRel.Launcher.exe", $"{LauncherConstants.FailedInstallArg(ValvirelProduct.CurrentUserUpdater)}");
                }

                if (!valviRelUpdaterData.IsInstalledAtMachineLevel)
                {
                    systemCalls.StartValvirelLauncherProcessSafe("valviRel.Launcher.exe", $"{LauncherConstants.FailedInstallArg(ValvirelProduct.MachineUpdater)}");
                }
            },
			"Startup Admin Operations");
		}

		/// <summary>
		/// The window is always created, but it is shown only when the installer UI is requested.
		/// Otherwise it stays hidden behind the tray icon.
		/// </summary>
		private void _CreateMainWindowBeginRoutine(CompositionRoot rootClasses, bool shouldLaunchInstallerUi, bool forceRunInit)
		{
			var updaterService = rootClasses.UpdaterService;
			var systemCalls = rootClasses.SystemCalls;

			var window = new MainWindow();

			// The first view model never forces an upgrade. The tray install actions rebuild the
			// data context with their own flags.
			_SetMainWindowDataContext(window, rootClasses, shouldLaunchInstallerUi, forceRunInit, false);

			Current.MainWindow = window;

			if (shouldLaunchInstallerUi)
			{
				window.Show();
			}

			// A mutable box shared by the fnExit and Closing closures. Only Exit sets it, so every
			// other close just hides the window.
			var allowShutdown = ItemWrapper.Create(false);

			string updaterPath = systemCalls.GetCurrentProcessFilePath();
			// Returns the action that removes the tray icon, which the Closing handler calls on a
			// real shutdown.
			var onCloseTrayAction =
				_AddTrayIcon(
					updaterPath,
					rootClasses.AppSettings.AllowRemoveValviRel,
					fnGetChainInstallType: () => Task.Run(() =>
					{
						// Checked before the path lookup, so an installed chain that needs
						// upgrading shows Upgrade rather than no actions. Task.Run keeps both
						// checks off the UI thread.
						if (updaterService.ChainRequiresForceUpgrade())
						{
							return ToolbarInstallType.ForceUpgrade;
						}

						var path = UpdaterHelpers.GetInstalledChainPath(systemCalls);
						return path != null ? ToolbarInstallType.NoActions : ToolbarInstallType.Install;
					}),
					fnInstallChainWithUi: () => _LaunchUserInstallFlowFromTrayIcon(rootClasses, window, false),
					fnForceUpgradeChainWithUi: () => _LaunchUserInstallFlowFromTrayIcon(rootClasses, window, forceUpgradeToLatest:true),
					fnCanStartChain: updaterService.CanStartChain,
					fnLaunchChain: () => updaterService.LaunchChain(),
					fnIsWindowVisible: () => window.IsVisible,
					fnShow: () =>
					{
						window.Show();
						if (window.WindowState == WindowState.Minimized)
						{
							window.WindowState = WindowState.Normal;
						}
					},
					fnHide: () => window.Hide(),
					fnSendDiagnostics: () => rootClasses.DiagnosticService.SendDiagnosticData(),
					fnExit: () =>
					{
						allowShutdown.Item = true; // window.Close triggers the cancel handler
						window.Close();
						Current.Shutdown();
					},
					fnRemoveValviRel: () =>
					{
						PerformSafe.Action(() =>
						{
							// Starts the launcher with the admin uninstall argument only when
							// admin rights can be obtained, and with the plain argument otherwise.
							var commandArg = systemCalls.CanRunAsAdmin() ? "UninstallAdmin" : "Uninstall";
							systemCalls.StartValvirelLauncherProcessSafe("valviRel.Launcher.exe", commandArg);
						}, "Uninstall Valvirel from Machine");
						window.Close();
						Current.Shutdown();
					});

			// Unless Exit set allowShutdown, closing hides the window and cancels, so the updater
			// keeps running in the tray. On a real close it disposes the view model, removes the
			// tray icon and shuts down.
			window.Closing += (object sender, CancelEventArgs args) =>
			{
				if (!allowShutdown.Item)
				{
					window.Hide();
					args.Cancel = true;
					return;
				}

				(window.DataContext as IDisposable)?.Dispose();
				onCloseTrayAction();

				Current.Shutdown();
			};


			// A null path passes a null version to the check below.
			var installedChain = UpdaterHelpers.GetInstalledChainPath(systemCalls);

			var schedulerProvider = rootClasses.DesktopSchedulerProvider;

			// The API check runs on the thread pool, and v is compared against
			// ClientVersions.ChainRespectsUnsupportedVersion. When it emits, the dispatcher
			// switches the view model to the invalid-version view, fixes the width at 500 with
			// height sized to content, and shows the window even if it started hidden.
			_unsupportedVersionSubscription = //
				rootClasses.ApiClient.GetIsChainVersionUnsupportedUnauthedObservable( //
						schedulerProvider.ThreadPool,
						installedChain?.Version,
						v => v < ClientVersions.ChainRespectsUnsupportedVersion)
					.ObserveOn(schedulerProvider.Dispatcher)
					.Subscribe(_ =>
					{
						// We want to show this prompt before anything else has been done.
						(window.DataContext as MainWindowViewModel)?.ShowInvalidChainVersion();
						window.Width = 500;
						window.SizeToContent = SizeToContent.Height;
						window.Show();
					});
		}

		private static void _LaunchUserInstallFlowFromTrayIcon(CompositionRoot rootClasses, MainWindow window, bool forceUpgradeToLatest)
		{
			// Installer UI and forced initial run are both true here, so a tray install or upgrade
			// always shows the full flow.
			_SetMainWindowDataContext(window, rootClasses, true, true, forceUpgradeToLatest);
			window.Show();
			if (window.WindowState == WindowState.Minimized)
			{
				window.WindowState = WindowState.Normal;
			}
		}

		/// <summary>
		/// The previous view model is disposed before replacement so its subscriptions stop.
		/// window.Hide is passed so the view model can hide the window itself.
		/// </summary>
		private static void _SetMainWindowDataContext(MainWindow window, CompositionRoot rootClasses, //
			bool shouldLaunchInstallerUi, bool forceRunInit, bool forceUpgradeToLatest)
		{
			(window.DataContext as IDisposable)?.Dispose();

			window.DataContext = new MainWindowViewModel(
				rootClasses.DesktopSchedulerProvider,
				rootClasses.SystemCalls,
				rootClasses.UpdaterService,
				rootClasses.UriOpenerService,
				rootClasses.ApiConstants,
				shouldLaunchInstallerUi,
				forceRunInit,
				forceUpgradeToLatest,
				window.Hide);
		}

		private Action _AddTrayIcon(
			string iconPath,
			bool allowRemoveValviRel,
			Func<Task<ToolbarInstallType>> fnGetChainInstallType,
			Action fnInstallChainWithUi,
			Action fnForceUpgradeChainWithUi,
			Func<bool> fnCanStartChain,
			Action fnLaunchChain,
			Func<bool> fnIsWindowVisible,
			Action fnShow,
			Action fnHide,
			Action fnSendDiagnostics,
			Action fnExit,
			Action fnRemoveValviRel)
		{
			// If building the tray icon yields null, the caller receives Actions.Empty, so the
			// Closing handler can always invoke the result.
			return PerformSafe.Perform(() =>
					{
						// The first five items start hidden. MouseDown sets their visibility each
						// time the icon is pressed, before the menu opens.
						var installToolbar = new System.Windows.Forms.MenuItem("Install Toolbar", //
							(sender, args) => { fnInstallChainWithUi(); }){Visible = false};

						var forceUpgradeToolbar = new System.Windows.Forms.MenuItem("Upgrade Toolbar", //
							(sender, args) => { fnForceUpgradeChainWithUi(); }) { Visible = false };

						var launchChainItem = new System.Windows.Forms.MenuItem("Launch Valvirel Desktop", //
							(sender, args) => { fnLaunchChain(); }){Visible = false};

						var showStatus = new System.Windows.Forms.MenuItem("Show Status", //
							(sender, args) => { fnShow(); }){Visible = false};

						var hideStatus = new System.Windows.Forms.MenuItem("Hide Status", //
							(sender, args) => { fnHide(); }){Visible = false};

						// When removal is not allowed, the Remove entry is null and WhereNotNull
						// drops it when the menu is built.
						var contextMenuItems = new[]
						{
							installToolbar,

							forceUpgradeToolbar,

							launchChainItem,
							
							showStatus,
							
							hideStatus,
							
							new System.Windows.Forms.MenuItem("Send Diagnostics",
								(sender, args) => { fnSendDiagnostics(); }),

							allowRemoveValviRel ? new System.Windows.Forms.MenuItem("Remove Valvirel", //
								(sender, args) => { fnRemoveValviRel(); }) : null,

							new System.Windows.Forms.MenuItem("Exit", //
								(sender, args) => { fnExit(); })
						};

						var contextMenu = new ContextMenu(contextMenuItems.WhereNotNull().ToArray());

						// Extracts the icon from the updater executable and falls back to a
						// generated icon when that yields null.
						var icon = PerformSafe.Perform(() => Icon.ExtractAssociatedIcon(iconPath),
								"Could not extract Updater icon") //
							?? _CreateEmptyValviRelGreenIcon();

						var notifyIcon = new System.Windows.Forms.NotifyIcon(new Container())
						{
							ContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(),
							Icon = icon,
							Text = "Valvirel",
							Visible = true,
							ContextMenu = contextMenu
						};

						// The launch and show/hide items are set synchronously. The install type
						// is then awaited from the thread pool, and Dispatcher.Invoke applies it
						// on the WPF dispatcher wherever the await resumes.
						notifyIcon.MouseDown += async (sender, args) =>
						{
							launchChainItem.Visible = fnCanStartChain();

							var windowVisible = fnIsWindowVisible();

							showStatus.Visible = !windowVisible;
							hideStatus.Visible = windowVisible;

							var type = await fnGetChainInstallType();

							Dispatcher.Invoke(() => _UpdateVisibleFromType(type, installToolbar, forceUpgradeToolbar));
						};

						// Mouse down doesn't work with icon in system menu area
						notifyIcon.MouseClick += (sender, args) =>
						{
							// A left click toggles the window: it hides when visible and shows
							// otherwise. Other buttons fall through to the context menu.
							if (args.Button == System.Windows.Forms.MouseButtons.Left)
							{
								if (fnIsWindowVisible())
								{
									fnHide();
								}
								else
								{
									fnShow();
								}
							}
						};

						// Hiding the icon and clearing Icon before Dispose removes it from the
						// notification area straight away.
						return new Action(() =>
						{
							notifyIcon.Visible = false;
							notifyIcon.Icon = null;
							notifyIcon.Dispose();
						});
					},
					"Add Tray icon") ?? Actions.Empty;
		}

		/// <summary>
		/// At most one of the two toolbar items is visible. For example, Install shows "Install
		/// Toolbar" and hides "Upgrade Toolbar".
		/// </summary>
		private static void _UpdateVisibleFromType(ToolbarInstallType type, System.Windows.Forms.MenuItem installToolbar, System.Windows.Forms.MenuItem forceUpgradeToolbar)
		{
			switch (type)
			{
				case ToolbarInstallType.NoActions:
					installToolbar.Visible = false;
					forceUpgradeToolbar.Visible = false;
					break;
				case ToolbarInstallType.Install:
					installToolbar.Visible = true;
					forceUpgradeToolbar.Visible = false;
					break;
				case ToolbarInstallType.ForceUpgrade:
					installToolbar.Visible = false;
					forceUpgradeToolbar.Visible = true;
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Draws a 10x10 bitmap filled with one solid color and wraps its HICON as an Icon, for use
		/// when the executable icon cannot be read.
		/// </summary>
		private static Icon _CreateEmptyValviRelGreenIcon()
		{
			return PerformSafe.Perform(() =>
			{
				var iconSize = 10;

				var bitmap = new Bitmap(iconSize, iconSize);
				using (var graphics = Graphics.FromImage(bitmap))
				{
					graphics.FillRectangle(new SolidBrush(Color.FromArgb(20, 148, 148)), //
						0, 0, iconSize, iconSize);
					return Icon.FromHandle(bitmap.GetHicon());
				}
			}, "Create Empty Valvirel Green Icon");
		}

		/// <summary>
		/// Chooses which toolbar item the tray menu shows: neither, Install, or Upgrade.
		/// </summary>
		private enum ToolbarInstallType
		{
			NoActions,
			Install,
			ForceUpgrade
		}

		/// <summary>
		/// Builds the updater's services by hand in dependency order. The constructor is private,
		/// so Buildup is the only way to get an instance.
		/// </summary>
		private class CompositionRoot : IDisposable
		{
			private readonly IDisposable _dispose;

			[SuppressMessage("ReSharper", "SuggestBaseTypeForParameter")] // Easier to drop new Func<>() in
			public static CompositionRoot Buildup()
			{
				// Construction order matters: each service takes only objects created above it.
				// For example, apiClient needs webSystemCalls and fileDownloader, which in turn
				// need chunkedDownloader.
				var systemCalls = new SystemCalls();
				var schedulerProvider = new DesktopSchedulerProvider(NoDelaySimulator.Instance);

				var apiConstants = new ApiConstants();

				var registryPersistenceShared = new RegistryPersistenceShared();

				// Nothing is persisted: saves and clears do nothing, and loads return no cookies.
				var cookieStore = new EmptyCookieStore();
				var appVersion = UpdaterApplicationInfo.GetApplicationVersion();

				var appSettings = valviRel.Updater.Services.AppSettings.LoadFromConfig();

				var interChainProcessService = new InterChainProcessService(systemCalls);
				var closeProcessService = new CloseProcessService(interChainProcessService, systemCalls);
				var identityProvider = new UpdaterIdentityProvider(registryPersistenceShared);

				var appContextProvider = new UpdaterApplicationContextProvider(systemCalls, appVersion);

				var webSystemCalls = new WebSystemCalls(appContextProvider, FixedWebSystemCallsSettings.Instance);
				var chunkedDownloader = new valviRel.ServiceLayer.FileDownloader.ChunkedDownloader(webSystemCalls, systemCalls);
				var fileDownloader = new valviRel.ServiceLayer.FileDownloader.FileDownloader(systemCalls, chunkedDownloader);
				
				var apiClient = new UpdaterApiClient(appContextProvider, apiConstants, systemCalls, //
					webSystemCalls, cookieStore, fileDownloader);

				var loggingProvider = new LoggingProvider(identityProvider, appContextProvider, systemCalls, apiConstants);

				var defaultBrowserHelper = new DefaultBrowserHelper();

				var registryHelper = new RegistryHelper(systemCalls);

				var machineReportingService = new MachineReportingService(identityProvider, apiConstants, systemCalls, //
					registryPersistenceShared, appContextProvider, defaultBrowserHelper, registryHelper);

				var shortcutService = new ShortcutService(systemCalls);

				// Both predicates always return true.
				var updaterInstallHelper = new UpdaterInstallHelper(systemCalls, apiClient, () => true, () => true);

				var updaterService = new UpdaterService(schedulerProvider.ThreadPool,
					closeProcessService, //
					appSettings,
					apiClient,
					registryPersistenceShared,
					systemCalls, updaterInstallHelper, //
					machineReportingService, shortcutService);

				var uriOpenerService = new UriOpenerService(systemCalls, apiConstants, defaultBrowserHelper);

				var diagnosticService = new UpdaterDiagnosticService( //
					appContextProvider, //
					apiClient, //
					identityProvider, //
					systemCalls, //
					defaultBrowserHelper);

				// Every object in this list that implements IDisposable is disposed, in array
				// order, when the root is disposed. apiConstants, defaultBrowserHelper and
				// registryHelper are not listed.
				var allClasses = new object[]
				{
					systemCalls,
					webSystemCalls,
					registryPersistenceShared,
					cookieStore,
					appVersion,
					appSettings,
					appContextProvider,
					chunkedDownloader,
					fileDownloader,
					apiClient,
					loggingProvider,
					schedulerProvider,
					updaterInstallHelper,
					updaterService,
					interChainProcessService,
					closeProcessService,
					uriOpenerService,
					diagnosticService,
					identityProvider,
					machineReportingService,
					shortcutService
				};

				return new CompositionRoot( //
					systemCalls,
					appSettings,
					apiConstants,
					apiClient,
					loggingProvider,
					schedulerProvider,
					updaterService,
					registryPersistenceShared,
					closeProcessService,
					interChainProcessService,
					uriOpenerService,
					diagnosticService,
					machineReportingService,
					shortcutService,
					allClasses);
			}

			// ReSharper disable UnusedAutoPropertyAccessor.Local
			[SuppressMessage("ReSharper", "ParameterOnlyUsedForPreconditionCheck.Local")]
			private CompositionRoot(
				ISystemCalls systemCalls,
				IAppSettings appSettings,
				IApiConstants apiConstants,
				IApiClientShared apiClient,
				ILoggingProvider loggingProvider,
				IDesktopSchedulerProvider desktopSchedulerProvider,
				IUpdaterService updaterService,
				ILocalPersistenceShared localPersistence,
				ICloseProcessService closeProcessService,
				IInterChainProcessService interChainProcessService,
				IUriOpenerService uriOpenerService,
				IDiagnosticService diagnosticService,
				IMachineReportingService machineReportingService,
				IShortcutService shortcutService,
				object[] allClasses)
			{
				SystemCalls = systemCalls;
				AppSettings = appSettings;
				ApiConstants = apiConstants;
				ApiClient = apiClient;
				LoggingProvider = loggingProvider;
				DesktopSchedulerProvider = desktopSchedulerProvider;
				UpdaterService = updaterService;
				LocalPersistence = localPersistence;
				CloseProcessService = closeProcessService;
				InterChainProcessService = interChainProcessService;
				UriOpenerService = uriOpenerService;
				DiagnosticService = diagnosticService;
				MachineReportingService = machineReportingService;
				ShortcutService = shortcutService;

				// Disposal first waits for the API client to finish pending work while blocking
				// new tasks, logging if it runs long. Only then are the services disposed, so that
				// work never runs against disposed dependencies.
				_dispose = global::System.Reactive.Disposables.Disposable.Create(() =>
				{
					AppCloseHelpers.WaitAllWithLongRunningLoggingSafe(desktopSchedulerProvider,  new[]
					{
						AppCloseHelpers.FlushBlockNewTaskAsync(ApiClient),
					});

					allClasses.OfType<IDisposable>().ForEach(x => x.Dispose());
				});
			}

			public ISystemCalls SystemCalls { get; }
			public IAppSettings AppSettings { get; }
			public IApiConstants ApiConstants { get; }
			public IApiClientShared ApiClient { get; }
			public ILoggingProvider LoggingProvider { get; }
			public IDesktopSchedulerProvider DesktopSchedulerProvider { get; }
			public IUpdaterService UpdaterService { get; }
			public ILocalPersistenceShared LocalPersistence { get; }
			public ICloseProcessService CloseProcessService { get; }
			public IInterChainProcessService InterChainProcessService { get; }
			public IUriOpenerService UriOpenerService { get; }
			public IDiagnosticService DiagnosticService { get; }
			public IMachineReportingService MachineReportingService { get; }
			public IShortcutService ShortcutService { get; }
			// ReSharper restore UnusedAutoPropertyAccessor.Local

			public void Dispose()
			{
				// Runs the composite disposal built in the constructor.
				_dispose.Dispose();
			}

			/// <summary>
			/// Cookie store with no storage: saving and clearing do nothing, and loading always
			/// returns an empty sequence.
			/// </summary>
			private class EmptyCookieStore : ICookieStore
			{
				public void SaveCookies(IEnumerable<Cookie> cookies)
				{
				}

				public IEnumerable<Cookie> LoadCookies()
				{
					return Enumerable.Empty<Cookie>();
				}

				public void ClearCookies()
				{
				}
			}
		}
	}
}
