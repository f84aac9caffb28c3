/*
 * Creates one shared WebView2 environment on first request and gives the same task to every
 * caller. Creation uses the startup arguments, an app setting that can select the least stable
 * runtime channel, and a location from Webview2FileLocation. Once creation succeeds, the
 * environment's new-browser-version event sets a latest-value observable to true, which callers
 * get through GetNewBrowserVersionAvailableObservable. Process info is queried only after creation
 * has begun, and the query runs on the dispatcher captured in the constructor.
 */
namespace valviRel.UI.Webviews
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows.Threading;
    using Valvirel.Library.Extensions;
    using valviRel.ServiceLayer.Interfaces;
    using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;
    using valviRel.ServiceLayer.Services.Webview;
    using Microsoft.Web.WebView2.Core;
    using ServiceLayer.Services;
    using Serilog;

    public class Webview2EnvironmentHandler : IWebview2EnvironmentHandler, IDisposable
    {
        /// <summary>
        /// This Lazy uses the default thread-safe mode, so _CreateEnvironment runs at most once. A
        /// faulted task stays cached, and every later await sees the same failure.
        /// </summary>
        private readonly Lazy<Task<CoreWebView2Environment>> _lazyInitialise;
        private readonly IWebView2StartupArgsProvider _webView2StartupArgsProvider;
        private readonly ISettingsService _settingsService;
        /// <summary>
        /// The dispatcher of the thread that constructs this object; GetWebviewProcessInfo runs
        /// environment calls on it.
        /// </summary>
        private readonly Dispatcher _uiDispatcher;

        /// <summary>
        /// Starts false and is only ever set to true, by the version event.
        /// </summary>
        private readonly LatestValueObservable<bool> _latestNewBrowserVersionAvailable =
            LatestValueObservable.Create(false);

        public Webview2EnvironmentHandler(IWebView2StartupArgsProvider webView2StartupArgsProvider, ISettingsService settingsService)
        {
            _webView2StartupArgsProvider = webView2StartupArgsProvider;
            _settingsService = settingsService;
            _lazyInitialise = new Lazy<Task<CoreWebView2Environment>>(_CreateEnvironment);
            _uiDispatcher = Dispatcher.CurrentDispatcher;
        }

        public async Task<CoreWebView2Environment> GetOrCreateEnvironment()
        {
            return await _lazyInitialise.Value;
        }

        public async Task<List<(int, CoreWebView2ProcessKind)>> GetWebviewProcessInfo()
        {
            // Checking IsValueCreated means a process query never starts environment creation.
            // Before first use, the method returns an empty list.
            if (_lazyInitialise.IsValueCreated)
            {
                var webViewEnvironment = await _lazyInitialise.Value;
                // GetProcessInfos runs through the captured dispatcher, and each entry is reduced
                // to a (process id, kind) pair.
                return await _uiDispatcher.InvokeAsync(() =>
                    webViewEnvironment.GetProcessInfos().ToList(p => (p.ProcessId, p.Kind)));
            }

            return new List<(int, CoreWebView2ProcessKind)>();
        }

        public LatestValueObservable<bool> GetNewBrowserVersionAvailableObservable()
        {
            return _latestNewBrowserVersionAvailable;
        }

        private async Task<CoreWebView2Environment> _CreateEnvironment()
        {
            var environmentOptions = new CoreWebView2EnvironmentOptions(_webView2StartupArgsProvider.GetArguments());
            // The setting is read once, at creation; changing it later has no effect on the cached
            // environment.
            var useLeastStableWebView2Version = _settingsService.GetAppSettings().UseLeastStableWebView2Version;

            if (useLeastStableWebView2Version)
            {
                // LeastStable makes the runtime search prefer the least stable installed channel
                // over the stable one.
                environmentOptions.ChannelSearchKind = CoreWebView2ChannelSearchKind.LeastStable;
            }

            var webView2InstallLocation = Webview2FileLocation.GetWebView2InstallLocation();
            Webview2FileLocation.SetLoaderDllLocation();
            // CreateAsync takes the browser executable folder first and the user data folder
            // second. Here null is the executable folder, so the runtime is found by search, and
            // webView2InstallLocation is the user data folder.
            var webview2Environment = await CoreWebView2Environment.CreateAsync (null, webView2InstallLocation, environmentOptions);
            if (useLeastStableWebView2Version)
            {
                Log.Information("Webview2 runtime least stable version initialisation starting - {WebView2LeastStableVersion}", webview2Environment.BrowserVersionString);
            }
            // The handler is attached only after creation succeeds; Dispose removes it.
            _HandleEnvironmentEvents(webview2Environment);

            return webview2Environment;
        }

        public void Dispose()
        {
            // Value is read only after IsValueCreated, so Dispose never starts creation. A task
            // that is unfinished, faulted or cancelled has no environment to detach from.
            if (!_lazyInitialise.IsValueCreated || _lazyInitialise.Value.IsFaulted || _lazyInitialise.Value.IsCanceled || !_lazyInitialise.Value.IsCompleted)
            {
                return;
            }

            _lazyInitialise.Value.Result.NewBrowserVersionAvailable -= _OnNewBrowserVersionAvailable;
        }

        private void _HandleEnvironmentEvents(CoreWebView2Environment coreWebview2Environment)
        {
            coreWebview2Environment.NewBrowserVersionAvailable += _OnNewBrowserVersionAvailable;
        }

        /// <summary>
        /// Both arguments are ignored. Any raise sets the flag, and repeated raises leave it true.
        /// </summary>
        private void _OnNewBrowserVersionAvailable(object a, object __)
        {
            Log.Information("New WebView2 browser version available");
            _latestNewBrowserVersionAvailable.Update(true);
        }
    }
}
