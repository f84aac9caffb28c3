/*
 * Starts the host and decides what happens on shutdown. Startup registers the URI protocol, builds
 * an AppStart adapter for the app start helper, replaces shortcuts and starts global hotkeys.
 * Dispose reads the helper's RestartMode. It can dispose only, relaunch and then dispose, or, for
 * the logout modes, clear WebView2 profile data, snapshot and clear cookies, relaunch, dispose and
 * then log out. The logout runs on a separate API client that reads the cookie snapshot, so the
 * order of these calls matters.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Net;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using Valvirel.Library.Extensions;
using valviRel.Host.Services;
using valviRel.ServiceLayer;
using valviRel.ServiceLayer.FileDownloader;
using valviRel.ServiceLayer.Interfaces;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
using valviRel.ServiceLayer.Services;
using valviRel.UI;
using valviRel.UI.Toolbar;

namespace valviRel.Host
{
	public class ChainHostStartup : IDisposable
	{
		private readonly ISystemCalls _systemCalls;
		private readonly IChainStartupClasses? _rootClasses;
		private readonly IAppStartHelper _appStartHelper;
		private readonly IShortcutService _shortcutService;
		private readonly IWebviewClearCachedDataProvider _webviewClearCachedDataProvider;
		private readonly IGlobalHotkeyService _globalHotkeyService;

		public ChainHostStartup(ISystemCalls systemCalls, IChainStartupClasses? rootClasses, IAppStartHelper appStartHelper, IShortcutService shortcutService, IWebviewClearCachedDataProvider webviewClearCachedDataProvider, IGlobalHotkeyService globalHotkeyService)
		{
			_systemCalls = systemCalls;
			_rootClasses = rootClasses;
			_appStartHelper = appStartHelper;
			_shortcutService = shortcutService;
			_webviewClearCachedDataProvider = webviewClearCachedDataProvider;
			_globalHotkeyService = globalHotkeyService;
		}

		public void Startup(ILocalPersistence localPersistence, ISystemParameters systemParameters, Action<Window> fnSetWindow)
		{
			// The "protocolLauncher" token is the same one StartupArgsHandler.ProcessStartArgs
			// checks for to run magic-link handling.
			MagicLinkHelper.WriteUriProtocolToRegistry(_systemCalls, "valviRelChain", "protocolLauncher");

			// The registration window is shown only when this user has never connected to the
			// principal system.
			var showRegistrationWindow = !localPersistence.HasUserEverConnectedToPrincipalSystem();

			var appStart = new AppStart(
				WorkflowPreferences.LoadFromDefaultSettings(localPersistence),
				showRegistrationWindow,
				wind =>
				{
					// The toolbar position is applied when the main window is created, before the
					// window is handed to the caller.
					wind.SetToolbarPosition(UserPreferences.LoadFromDefaultSettings(40, 90, localPersistence, systemParameters));
					fnSetWindow(wind);
				});

			_appStartHelper.StartUp(appStart);

			_shortcutService.DeleteLegacyDesktopAndStartupIcons();

			_globalHotkeyService.Start();

			PerformSafe.Action(() => ShortcutHelper.CreateDesktopIcon(Assembly.GetExecutingAssembly().Location, "valviRel Desktop", "valviRel.Host", null), "Could not create desktop icon", Serilog.Events.LogEventLevel.Error);
		}

		public void Dispose()
		{
			// Each branch ends by disposing the app start helper and the root classes; the
			// branches differ only in what runs before and after that.
			switch (_appStartHelper.RestartMode)
			{
				case RestartMode.NoAction:
					_PerformAppStartAndCompositeRootDispose();
					break;
				case RestartMode.RestartNormal:
					// The new process is launched before this one disposes, so it starts while
					// this one is still alive; its "RestartNormal" argument makes
					// StartupArgsHandler return Continue before the single-instance check.
					_StartNewChain();
					_PerformAppStartAndCompositeRootDispose();
					break;
				case RestartMode.ForceLogoutThenRestart:
				case RestartMode.LogoutThenRestart:
				{
					_webviewClearCachedDataProvider.ClearWebView2UserProfileFiles();
					// The cookies must be captured before they are cleared, because the logout
					// after disposal still needs them to authenticate.
					var cookies = _SnapshotAndClearCookiesAndBlockApiClient();
					_StartNewChain();
					_PerformAppStartAndCompositeRootDispose();
					// Logout runs last, after the root classes are disposed, using objects built
					// only from the snapshot.
					_LogoutUserSafe(cookies);
					break;
				}
				default:
					// Any RestartMode value not handled above throws.
					throw new ArgumentOutOfRangeException();
			}
		}

		private void _StartNewChain(params string[] additionalArgs)
		{
			// "RestartNormal" always comes first; for example _StartNewChain("x") passes
			// ["RestartNormal", "x"], and the calls here pass just ["RestartNormal"].
			_systemCalls.RestartCurrentProcessSafe(new[] { "RestartNormal" }.Concat(additionalArgs).ToArray());
		}

		private void _PerformAppStartAndCompositeRootDispose()
		{
			_appStartHelper.Dispose();
			_rootClasses.Dispose();
		}

		private ImmutableArray<Cookie> _SnapshotAndClearCookiesAndBlockApiClient()
		{
			var cookieStore = new RegistryCookieStore(new AuthHelper(), new ApiConstants());
			// A null result from LoadCookies becomes an empty array, so the logout always gets a
			// non-null snapshot.
			var cookies = (cookieStore.LoadCookies() ?? Enumerable.Empty<Cookie>()).ToImmutableArray();

			// block the api client so no other requests can be made while we are logging out this user
			_rootClasses.ServiceProvider.ApiClient.BlockNewRequestsAndCookies();

			// clear cookies before restarting
			cookieStore.ClearCookies();
			
			// set valviRelUserId to null
			var localPersistence = new RegistryPersistence();
			// Returns the snapshot taken before the store was cleared.
			localPersistence.SetValviRelUserId(null);
			return cookies;
		}

		private void _LogoutUserSafe(ImmutableArray<Cookie> snapshotcookies)
		{
			// ReSharper disable once AccessToDisposedClosure - safe as we wait at the end for requests
			var readonlyCookieStore = new ReadonlyCookieStore(snapshotcookies);
			
			// A fresh service graph is built because the root classes are already disposed here;
			// only their ApplicationInfo and AppSettings are read.
			var mainSystemCalls = new SystemCalls();

			var mainApplicationContextProvider = new ChainApplicationContextProvider(_rootClasses?.ApplicationInfo, mainSystemCalls);

			// The mock is chosen only when UseRealChainServer is exactly false; with null
			// _rootClasses the comparison null == false is false, so the real WebSystemCalls is
			// used.
			var webSystemCalls = _rootClasses?.AppSettings.UseRealChainServer == false
				? (IWebSystemCalls)new MockWebSystemCalls(mainSystemCalls, FixedWebSystemCallsSettings.Instance)
				: new WebSystemCalls(mainApplicationContextProvider, FixedWebSystemCallsSettings.Instance);

			// If AppSettings is null, NoDelaySimulator is used as the fallback.
			var systemSchedulerProvider = new DesktopSchedulerProvider((ISchedulerDelaySimulator?)_rootClasses?.AppSettings ?? NoDelaySimulator.Instance);

			var fileDownloader = new FileDownloader(mainSystemCalls, new ChunkedDownloader(webSystemCalls, mainSystemCalls));

			// This client reads the snapshot through ReadonlyCookieStore, whose SaveCookies drops
			// writes, so the cleared registry store is not written back through this client.
			var apiClient = new ApiClient(
				systemSchedulerProvider,
				mainApplicationContextProvider,
				new ApiConstants(),
				mainSystemCalls,
				webSystemCalls,
				readonlyCookieStore,
				fileDownloader,
				new[] { new ValvirelPrNumberHeaderMutator(_rootClasses?.AppSettings) });

			var interChainProcessService = new InterChainProcessService(mainSystemCalls);
			var registryPersistence = new RegistryPersistenceShared();
			var identityService = new IdentityService(systemSchedulerProvider, apiClient, interChainProcessService, registryPersistence, mainSystemCalls);

			var logoutTask = AppCloseHelpers.LogOutNewTaskAsync(identityService);
			var flushTask = AppCloseHelpers.FlushBlockNewTaskAsync(apiClient);

			// Both tasks are already running; this waits for the logout and the flush together.
			systemSchedulerProvider.WaitAllWithLongRunningLoggingSafe(logoutTask, flushTask);
		}

		/// <summary>
		/// Adapts the values and the window callback gathered in Startup to IAppStart.
		/// </summary>
		private class AppStart(IWorkflowPreferences workflowPreferences, bool showRegistrationWindow, Action<ToolbarView> fnOnMainWindowCreate) : IAppStart
		{
			private readonly Action<ToolbarView> _fnOnMainWindowCreate = fnOnMainWindowCreate;

			public IWorkflowPreferences WorkflowPreferences { get; } = workflowPreferences;
			public bool ShowRegistrationWindow { get; } = showRegistrationWindow;

			public IObservable<Unit> GetObservableContentRendered(Window window)
			{
				// Each subscription attaches a ContentRendered handler, and the handler is
				// detached again on unsubscribe.
				return Observable.FromEventPattern<EventHandler, EventArgs>(e => window.ContentRendered += e, e => window.ContentRendered -= e).ToObsUnit();
			}

			public void OnMainWindowCreate(ToolbarView window)
			{
				_fnOnMainWindowCreate.Invoke(window);
			}
		}

		/// <summary>
		/// Cookie store fixed to one snapshot; loads return it unchanged.
		/// </summary>
		private class ReadonlyCookieStore(ImmutableArray<Cookie> cookies) : ICookieStore
		{
			private readonly ImmutableArray<Cookie> _cookies = cookies;

			/// <summary>
			/// Writes are ignored on purpose, so the snapshot never changes.
			/// </summary>
			public void SaveCookies(IEnumerable<Cookie> cookies)
			{
			}

			public IEnumerable<Cookie> LoadCookies()
			{
				return _cookies;
			}
		}
	}
}
