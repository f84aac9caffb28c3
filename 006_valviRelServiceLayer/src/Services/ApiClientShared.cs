/*
 * Provides the base for API clients that send GET, POST, PUT and DELETE requests and file
 * downloads through injected system-call wrappers. Each verb helper hands a delegate to
 * _PerformHttpTracked. That method runs the delegate on the thread pool and records the task in a
 * concurrent map so FlushCurrent and Dispose can wait on it. It also publishes the results of
 * Server-type calls to an observable. _PerformHttpSafeLogged loads stored cookies into the web
 * client, retries transient failures up to two extra times, turns error responses and exceptions
 * into failed WrappedResults, and saves changed cookies afterwards. Once
 * BlockNewRequestsAndCookies is called, new requests and downloads fail at once and cookies are no
 * longer saved.
 */
namespace valviRel.ServiceLayer.Services
{
  using System;
  using System.Collections.Concurrent;
  using System.Collections.Generic;
  using System.Collections.Immutable;
  using System.Linq;
  using System.Net;
  using System.Net.Http;
  using System.Net.Http.Headers;
  using System.Reactive.Subjects;
  using System.Runtime.CompilerServices;
  using System.Security.Cryptography;
  using System.Text;
  using System.Threading;
  using System.Threading.Tasks;
  using Valvirel.Desktop.PublicDto;
  using Valvirel.Library.Extensions;
  using valviRel.ServiceLayer.Entities;
  using valviRel.ServiceLayer.Interfaces;
  using valviRel.Shared.DTO;
  using Serilog;
  using Serilog.Events;

  /// <summary>
  /// Derived clients call the protected _GET, _POST, _PUT and _DELETE helpers with a route and a
  /// URL type, and can observe server results through _GetObservableServerResults.
  /// </summary>
  public abstract class ApiClientShared : IDisposable, IApiClientShared
  {
    /// <summary>
    /// Highest retry index: attempts are numbered 0, 1 and 2, so one request is sent at most three
    /// times.
    /// </summary>
    private const         int      _retryLimit     = 2;
    /// <summary>
    /// Base step for back-off: the wait before retry n grows with this value times n squared,
    /// capped at ten steps.
    /// </summary>
    private static readonly TimeSpan _retryStepDelay = TimeSpan.FromSeconds(2);

    /// <summary>
    /// Keyed by a fresh Guid per request. The value pairs the running task with an anonymous record
    /// of payload, route, log flag and issuing thread id. Entries are removed when the request
    /// finishes.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, Tuple<Task, object>> _mapRunningRequests =
      new ConcurrentDictionary<Guid, Tuple<Task, object>>();

    protected readonly IApiConstants                                         _apiConstants;
    protected readonly ICookieStore                                          _cookieStore;
    private readonly   IApplicationContextProvider                           _applicationContextProvider;
    private readonly   ISystemCalls                                          _systemCalls;
    protected readonly IWebSystemCalls                                       _webSystemCalls;
    private readonly   IFileDownloader                                      _fileDownloader;
    private readonly   ImmutableArray<IHeaderMutator>                       _headerMutators;
    /// <summary>
    /// Receives the result of every Server-type request, success or failure, so subclasses can
    /// react to responses in one place.
    /// </summary>
    private readonly DisposeSafeSubject<WrappedResult<HttpResponseMessage>> _subjectChainServerApiResults =
      DisposeSafe.CreateSubject<WrappedResult<HttpResponseMessage>>();

    /// <summary>
    /// Cookies are added to and read back from the web client under this single URI, whatever URL
    /// type a request targets.
    /// </summary>
    private readonly Uri                                             _baseWebUri;
    /// <summary>
    /// One-way flag: nothing in this class sets it back to false, so after blocking, later
    /// requests, downloads and cookie saves are all skipped.
    /// </summary>
    private          bool                                            _blockNewRequestsAndCookies;

    protected ApiClientShared(
      IApplicationContextProvider      applicationContextProvider,
      IApiConstants                    apiConstants,
      ISystemCalls                     systemCalls,
      IWebSystemCalls                  webSystemCalls,
      ICookieStore                     cookieStore,
      IFileDownloader                  fileDownloader,
      IEnumerable<IHeaderMutator>      headerMutators
    )
    {
      _applicationContextProvider = applicationContextProvider;
      _apiConstants               = apiConstants;
      _systemCalls                = systemCalls;
      _webSystemCalls             = webSystemCalls;
      _cookieStore                = cookieStore;
      _fileDownloader             = fileDownloader;
      // Snapshot of the mutators, applied in order to every attempt's headers after the built-in
      // ones.
      _headerMutators             = headerMutators.ToImmutableArray();
      // Parsing here makes a malformed WebServerUrl fail at construction rather than on the first
      // request.
      _baseWebUri                 = _BuildUri(apiConstants.WebServerUrl);
    }

    public void BlockNewRequestsAndCookies() => _blockNewRequestsAndCookies = true;

    /// <summary>
    /// Cancels downloads first, then blocks the calling thread until every tracked request has
    /// completed.
    /// </summary>
    public void FlushCurrent()
    {
      PerformSafe.ActionNoLog(() => _fileDownloader.CancelDownloads());
      _FlushRunningRequests();
    }

    public void Dispose()
    {
      // Running requests are waited on before the result subject is disposed.
      _FlushRunningRequests();
      _subjectChainServerApiResults.Dispose();
    }

    public Task<WrappedResult<HttpResponseMessage>> SendDiagnosticData(DiagnosticData diagnosticData)
    {
      return _POSTWithDTOPayload(_apiConstants.DiagnosticsController, diagnosticData);
    }

    public Task<WrappedResult<HttpResponseMessage>> GetChainVersion()
    {
      // Version data comes from the CDN, so the result is not published to server-result
      // subscribers and no cookies are saved afterwards.
      return _GETPayload(_apiConstants.DesktopVersionData, urlType: UrlType.Cdn);
    }

    public Task<WrappedResult<HttpResponseMessage>> GetUpdaterVersionData()
    {
      return _GETPayload(_apiConstants.UpdaterVersionData, urlType: UrlType.Cdn);
    }

    public Task<WrappedResult<HttpResponseMessage>> GetIsChainVersionValidUnauthed(Version chainVersion)
    {
      // Version.ToString is appended as a path segment, e.g. version 1.2.3 gives
      // "{ChainVersionValidUnauthed}/1.2.3" under the server's /api/ path.
      return _GETPayload(
        $"{_apiConstants.ChainVersionValidUnauthed}/{chainVersion}"
      );
    }

    /// <summary>
    /// Both values become path segments, e.g. organisation 42 and version 2.0 give
    /// "{ChainVersionValidForOrganisation}/42/2.0".
    /// </summary>
    public Task<WrappedResult<HttpResponseMessage>> GetIsChainVersionValidForOrganisation(
      int     organisationId,
      Version chainVersion
    ) =>
      _GETPayload(
        $"{_apiConstants.ChainVersionValidForOrganisation}/{organisationId}/{chainVersion}"
      );

    public async Task<WrappedResult<string>> DownloadUpdater(
      string                        versionUrl,
      string                        directoryForDownload,
      InstallLocation               installLocation,
      Action<FileProgress>          onProgressChanged
    ) {
      // The same local-time stamp goes into both names, so the installer and its success marker
      // file can be matched.
      var timestamp        = DateTime.Now.ToString("yy-MM-dd_HH-mm_ss");
      // The InstallLocation value's name is embedded in the installer file name.
      var filename         = $@"valvirel.updater_{installLocation}_{timestamp}.msi";
      var successFilename = $@"DownloadComplete_{timestamp}.txt";
      return await _PerformDownloadWithProgress(directoryForDownload, filename, successFilename, onProgressChanged, versionUrl);
    }
    

    public Task<WrappedResult<string>> DownloadChainWithProgress(
      string                        versionUrl,
      string                        directoryForDownload,
      string                        fileName,
      string                        downloadSuccessFileName,
      Action<FileProgress> onProgressChanged
    )
    {
      return _PerformDownloadWithProgress(directoryForDownload, fileName, downloadSuccessFileName, onProgressChanged, versionUrl);
    }

    protected IObservable<WrappedResult<HttpResponseMessage>> _GetObservableServerResults() =>
      _subjectChainServerApiResults.SafeObservable();

    /// <summary>
    /// Shared by both download entry points. It checks the block flag, ensures the directory
    /// exists, builds both paths and passes them with the progress callback to the file downloader.
    /// </summary>
    private async Task<WrappedResult<string>> _PerformDownloadWithProgress(
      string                        directoryForDownload,
      string                        fileName,
      string                        successFileName,
      Action<FileProgress>          onProgressChanged, string downloadUrl)
    {
      if (_blockNewRequestsAndCookies)
      {
        // Access is blocked - so just return gracefully without attempting download or file system interactions
        return WrappedResult.Fail<string>("Block requested");
      }
      _systemCalls.DirectoryCreateDirectorySafe(directoryForDownload);
      // Directory and file name are joined with a literal backslash separator.
      var filePath = $@"{directoryForDownload}\{fileName}";
      var successPath = $@"{directoryForDownload}\{successFileName}";
      // The "Exception downloading file" failed result is the fallback handed to PerformSafe,
      // together with an error-level message naming the URL.
      return await PerformSafe.PerformTask(
        () => _fileDownloader.DownloadFile(downloadUrl, filePath, successPath, onProgressChanged),
        WrappedResult.Fail<string>("Exception downloading file"),
        $"Could not download file: {downloadUrl}",
        LogEventLevel.Error
      );
    }

    /// <summary>
    /// Wraps UriFormatException in ArgumentException so the message names the bad setting. A null
    /// url raises ArgumentNullException from the Uri constructor, which is not caught here.
    /// </summary>
    private static Uri _BuildUri(string url)
    {
      try
      {
        return new Uri(url);
      }
      catch (UriFormatException e)
      {
        throw new ArgumentException(
          $@"Error constructing ApiClient. apiConstants.Url is not a valid URI. See APIClientTestBase for an example of mocking apiConstants.Url.",
          e
        );
      }
    }

    /// <summary>
    /// Waits synchronously for all tracked tasks. The values are copied to an array first, so
    /// requests finishing and removing themselves do not disturb the wait.
    /// </summary>
    private void _FlushRunningRequests()
    {
      if (_mapRunningRequests.IsEmpty)
      {
        return;
      }

      var allTasks = _mapRunningRequests.Values.Select(x => x.Item1).ToArray();
      try
      {
        // WaitAll throws an AggregateException only after all tasks end if any faulted or was
        // cancelled. It is logged, not rethrown, so FlushCurrent and Dispose still complete.
        Task.WaitAll(allTasks);
      }
      catch (Exception e)
      {
        Log.Error(e, "Error Flush Running Requests");
      }
    }


    protected Task<WrappedResult<HttpResponseMessage>> _POSTNoBody(string apiPath)
    {
      // The empty string is still passed through the JSON serializer like any other payload.
      return _POSTWithDTOPayload(apiPath, string.Empty);
    }

    protected Task<WrappedResult<HttpResponseMessage>> _POSTWithDTOPayload<T>(
      string   apiPath,
      T        dtoPayload,
      bool     canLogPayload    = false,
      UrlType  urlType          = UrlType.Server,
      CancellationToken cancellationToken = default
    )
    {
      // The payload is serialized once, before any attempt, and the same string is resent on every
      // retry.
      return _POSTPayload(JSONHelpers.SerializeSimple(dtoPayload), apiPath, canLogPayload, urlType, cancellationToken);
    }

    private Task<WrappedResult<HttpResponseMessage>> _POSTPayload(
      string   stringPayload,
      string   api,
      bool     canLogPayload,
      UrlType  urlType,
      CancellationToken cancellationToken
    )
    {
      return _PerformHttpTracked(stringPayload, api, urlType, (sp, correlationId, currentRetry, url) =>
      {
        // Built inside the delegate, so every attempt gets fresh content whose headers carry that
        // attempt's retry number.
        var stringContent = new StringContent(sp, Encoding.UTF8, "application/json");
        // For POST and PUT, the custom headers go on the content's header collection.
        _AddHeaders(stringContent.Headers, correlationId, currentRetry);
        // The caller's token is captured here directly. The overload used below passes
        // CancellationToken.None onward, so this token reaches only the POST call itself, not the
        // retry delays or the cancellation rethrow.
        return _webSystemCalls.PostAsync(url, stringContent, cancellationToken);
      }, canLogPayload);
    }

    protected Task<WrappedResult<HttpResponseMessage>> _PUTWithDTOPayload<T>(
      string   apiPath,
      T        dtoPayload,
      bool     canLogPayload    = false,
      UrlType  urlType          = UrlType.Server
    )
    {
      return _PUTPayload(JSONHelpers.SerializeSimple(dtoPayload), apiPath, canLogPayload, urlType);
    }

    private Task<WrappedResult<HttpResponseMessage>> _PUTPayload(
      string  stringPayload,
      string  api,
      bool    canLogPayload,
      UrlType urlType
    )
    {
      return _PerformHttpTracked(stringPayload, api, urlType, (sp, correlationId, currentRetry, url) =>
      {
        var stringContent = new StringContent(sp, Encoding.UTF8, "application/json");
        _AddHeaders(stringContent.Headers, correlationId, currentRetry);
        // PUT takes no cancellation token, so it runs until the web call completes or fails.
        return _webSystemCalls.PutAsync(url, stringContent);
      }, canLogPayload);
    }

    /// <summary>
    /// GET is the only verb here that uses the cancellable overload, so its token also governs
    /// retry delays and the cancellation rethrow.
    /// </summary>
    protected Task<WrappedResult<HttpResponseMessage>> _GET(string apiPath, CancellationToken cancellationToken = default) =>
      _GETPayload(apiPath, cancellationToken: cancellationToken);

    protected Task<WrappedResult<HttpResponseMessage>> _GETPayload(
      string    api,
      bool      canLogPayload    = false,
      UrlType   urlType          = UrlType.Server,
      CancellationToken cancellationToken = default
    )
    {
      return _PerformHttpTracked(string.Empty, api, urlType, (_, correlationId, currentRetry, url, token) =>
      {
        // With no body, headers are handed to the web wrapper as a callback instead of being set
        // on content.
        return _webSystemCalls.GetAsync(url, h => _AddHeaders(h, correlationId, currentRetry), token);
      }, canLogPayload, cancellationToken);
    }

    protected Task<WrappedResult<HttpResponseMessage>> _DELETE(
      string apiPath
    ) =>
      _DELETEPayload(apiPath);

    protected Task<WrappedResult<HttpResponseMessage>> _DELETEPayload(
      string    api,
      bool      canLogPayload    = false,
      UrlType   urlType          = UrlType.Server
    )
    {
      return _PerformHttpTracked(string.Empty, api, urlType, (_, correlationId, currentRetry, url) =>
      {
        return _webSystemCalls.DeleteAsync(url, h => _AddHeaders(h, correlationId, currentRetry));
      }, canLogPayload);
    }

    /// <summary>
    /// Adapts a non-cancellable delegate to the cancellable overload by ignoring the token argument
    /// and passing CancellationToken.None.
    /// </summary>
    protected Task<WrappedResult<HttpResponseMessage>> _PerformHttpTracked(
      string   stringPayload,
      string   api,
      UrlType  urlType,
      PerformHttp fnPerformHttp,
      bool     canLogPayload
    )
    {
      return _PerformHttpTracked(
        stringPayload,
        api,
        urlType,
        (payload, id, retry, url, _) => fnPerformHttp(payload, id, retry, url),
        canLogPayload,
        CancellationToken.None
      );
    }
    protected async Task<WrappedResult<HttpResponseMessage>> _PerformHttpTracked(
      string   stringPayload,
      string   api,
      UrlType  urlType,
      PerformCancellableHttp fnPerformHttp,
      bool     canLogPayload,
      CancellationToken cancellationToken
    )
    {
      // Checked before any work, so a blocked client returns a failed result without starting a
      // task or touching cookies.
      if (_blockNewRequestsAndCookies)
      {
        return WrappedResult.Fail<HttpResponseMessage>("Block requested");
      }

      // Started on the thread pool before it is registered, so the task already exists when it is
      // stored for flushing.
      var requestTask = Task.Run(() => _PerformHttpSafeLogged(
        stringPayload,
        api,
        urlType,
        fnPerformHttp,
        canLogPayload,
        cancellationToken
      ));
      var trackKey = Guid.NewGuid();
      // Diagnostic record stored beside the task, including the id of the thread that issued the
      // request.
      var obj = new
      {
        stringPayload = stringPayload,
        api = api,
        canLogPayload = canLogPayload,
        ThreadId = Thread.CurrentThread.ManagedThreadId
      };
      // A freshly generated Guid is not already a key, so TryAdd is expected to succeed.
      _mapRunningRequests.TryAdd(trackKey, new Tuple<Task, object>(requestTask, obj));
      try
      {
        var httpResult = await requestTask.ConfigureAwait(false);
        // Only Server results are published. CDN, Audit and Unified calls are not.
        if (urlType == UrlType.Server)
        {
          _subjectChainServerApiResults.SafeOnNext(httpResult);
        }

        return httpResult;
      }
      finally
      {
        // Runs whether the request returned or threw, so the map holds only unfinished requests.
        if (!_mapRunningRequests.TryRemove(trackKey, out _))
        {
          Log.Error("Could not remove key from running request");
        }
      }
    }

    /// <summary>
    /// Signature for verbs without cancellation. correlationId stays the same across the retries of
    /// one request, while currentRetry counts up from 0.
    /// </summary>
    protected delegate Task<HttpResponseMessage> PerformHttp(
      string   payload,
      Guid     correlationId,
      int      currentRetry,
      string   url);

    protected delegate Task<HttpResponseMessage> PerformCancellableHttp(
      string   payload,
      Guid     correlationId,
      int      currentRetry,
      string   url,
      CancellationToken cancellationToken);

    /// <summary>
    /// Handles one logical request. It builds the URL, loads cookies, runs the delegate with
    /// retries, and logs the outcome. It then converts the response into a WrappedResult and saves
    /// changed cookies. Any exception other than requested cancellation becomes a failed result.
    /// </summary>
    private async Task<WrappedResult<HttpResponseMessage>> _PerformHttpSafeLogged(
      string   stringPayload,
      string   api,
      UrlType  urlType,
      PerformCancellableHttp fnPerformHttp,
      bool     canLogPayload,
      CancellationToken cancellationToken
    )
    {
      var sw = _systemCalls.StopwatchStartNew();
      // Built before the try block, so an unsupported UrlType throws ArgumentOutOfRangeException
      // to the awaiting caller instead of producing a failed result.
      var url = _BuildUrlFromApiRoute(api, urlType);

      // The payload enters logs only when the caller allows it, and then cut to 3000 characters.
      var logPayload = canLogPayload
        ? stringPayload.LimitToLength(3000)
        : "<redacted>";

      // Updated cookies will saved after the response
      var loadedCookies = _LoadAndAddCookiesSafe();
      // requestId appears only in log lines. Unlike the correlation id, it is not sent in any
      // header.
      var requestId = Guid.NewGuid().ToString();

      // Used for both trace and error logs. It reads the stopwatch when called, so the logged
      // request time includes every retry and delay.
      void _LogError(LogEventLevel logLevel, string msgTemplateLevelDescription,
        string payload, Exception exception, HttpResponseMessage responseMessage)
      {
        Log.Write(logLevel, exception,
          $@"ApiClient {msgTemplateLevelDescription}:
RequestTime (s): {{requestTime}}
StatusCode: {{statusCode}}
URL: {{url}}
RequestId {{requestId}}
Payload:
{{payLoad}}",
          sw.Elapsed.TotalSeconds,
          responseMessage?.StatusCode,
          url,
          requestId,
          payload.LimitToLength(3000));
      }

      try
      {
        // One correlation id per logical request, sent on every attempt, so retries can be tied
        // together while ValvirelRetryAttempt tells them apart.
        var correlationId = Guid.NewGuid();
        var (httpResp, retryCount) = await _PerformHttpWithRetry(
          sw,
          currentRetry => fnPerformHttp(stringPayload, correlationId, currentRetry, url, cancellationToken),
          0,
          (httpResponse, ex, count) =>
          {
            // Each retry is logged at Information level with the network availability at that
            // moment.
            Log.Information(ex,
            $@"ApiClient Retry Attempt: {{count}} StatusCode: {{statusCode}}
Network available: {{networkAvailable}}
URL: {{url}}
RequestId {{requestId}}
CorrelationId {{nCorrelationId}}
Payload:
{{logPayload}}",
              count,
              (httpResponse?.StatusCode.ToString() ?? "<unknown>"),
              _systemCalls.IsNetworkAvailable(),
              url,
              requestId,
              correlationId,
              logPayload
            );
          },
          cancellationToken);

        // Success is judged on the final response only, after any retries.
        if (httpResp.IsSuccessStatusCode)
        {
          _LogError(LogEventLevel.Verbose, "trace", logPayload, null, httpResp);
          // A separate retry-success entry is written only when at least one retry was needed.
          if (retryCount > 0)
          {
            Log.Information(
              "ApiClient Retry Success: {count} StatusCode: {statusCode}\nURL: {url}\nRequestId {requestId}\nRequestTime (s): {requestTime}",
              retryCount,
              httpResp.StatusCode,
              url,
              requestId,
              sw.Elapsed.TotalSeconds);
          }
          return WrappedResult.Create(httpResp);
        }

        // The server returned an error status code
        _LogError(LogEventLevel.Information, "error", $"Reason Phrase: {httpResp.ReasonPhrase}\n" + logPayload, null,
          httpResp);
        // A non-success status gives a failed result that still carries the response, with a
        // message taken from the body or the status code.
        var errorResultMessage = await _GetDisplayErrorMessage(httpResp);
        return new WrappedResult<HttpResponseMessage>(false, errorResultMessage, string.Empty, httpResp);
      }
      // ReSharper disable once RedundantCatchClause
      catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested)
      {
        // Requested cancellation propagates as an exception rather than becoming a failed result.
        throw;
      }
      catch (Exception e)
      {
        // A cancelled web request surfaces as a WebException, so rethrow as cancellation if it was requested
        if (e is WebException webEx && webEx.Status == WebExceptionStatus.RequestCanceled)
        {
          // Turns a cancelled WebException into OperationCanceledException when the token was
          // cancelled. Otherwise control falls through and it is treated as an ordinary failure.
          cancellationToken.ThrowIfCancellationRequested();
        }

        _LogError(LogEventLevel.Information, "error", logPayload, e, null);
        // Exceptions yield a failed result with a generic message and no response. The exception
        // itself is only logged.
        return new WrappedResult<HttpResponseMessage>(false,
          "Oops, that didn't work! Please try again in a few minutes.", string.Empty, null);
      }
      finally
      {
        // Cookies are saved only after Server requests, though they are loaded for every URL type.
        // This runs even when an exception was thrown.
        if (urlType == UrlType.Server)
        {
          _GetAndSaveCookiesIfUpdatedSafe(loadedCookies);
        }
      }
    }

    /// <summary>
    /// Each call makes one attempt with the given index. It returns on any status other than 408,
    /// 500, 503 or 504, or once the limit is reached. Otherwise it waits and recurses with the
    /// index plus one.
    /// </summary>
    private async Task<(HttpResponseMessage, int Count)> _PerformHttpWithRetry(
      IStopWatch sw,
      Func<int, Task<HttpResponseMessage>> fnPerform,
      int currentRetryCount,
      Action<HttpResponseMessage, Exception, int> fnLogRetry,
      CancellationToken cancellationToken)
    {
      try
      {
        var httpResp = await fnPerform(currentRetryCount);
        // On the last attempt any response, even a 500, is returned as is for the caller to treat
        // as an error.
        if (currentRetryCount >= _retryLimit)
        {
          return (httpResp, currentRetryCount);
        }

        switch (httpResp.StatusCode)
        {
          case HttpStatusCode.RequestTimeout:
          case HttpStatusCode.InternalServerError:
          case HttpStatusCode.ServiceUnavailable:
          case HttpStatusCode.GatewayTimeout:
            fnLogRetry(httpResp, null, currentRetryCount);
            break;
          default:
            // Every other status, including 502 and all success codes, ends retrying.
            return (httpResp, currentRetryCount);
        }
      }
      catch (Exception ex)
      {
        if (!_ShouldRetryHttpOperation(ex, currentRetryCount))
        {
          // A non-retryable exception, or any exception on the last attempt, propagates to
          // _PerformHttpSafeLogged.
          throw;
        }

        fnLogRetry(null, ex, currentRetryCount);
      }

      var nextCount = currentRetryCount + 1;
      // Adds the Seconds component of the elapsed time to 2·n² seconds, limited by Min to 20.
      // Example: with 1 s elapsed, retry n=1 waits 1+2=3 s; with 5 s elapsed, retry n=2 waits
      // 5+8=13 s.
      var seconds = (sw.Elapsed.Seconds + _retryStepDelay.Seconds * nextCount * nextCount)
        .Min(_retryStepDelay.Seconds * 10);
      // The delay goes through the system-call wrapper with the token, so a cancelled token can
      // end the wait.
      await _systemCalls.TaskDelay(TimeSpan.FromSeconds(seconds), cancellationToken);

      return await _PerformHttpWithRetry(sw, fnPerform, nextCount, fnLogRetry, cancellationToken);
    }

    /// <summary>
    /// Retries only below the limit. It retries any HttpRequestException, and certain
    /// WinHttpException and WebException texts matched by type name string, so no reference to
    /// those types is needed.
    /// </summary>
    private static bool _ShouldRetryHttpOperation(Exception ex, int currentRetryCount)
    {
      if (currentRetryCount >= _retryLimit)
      {
        return false;
      }

      if (ex is HttpRequestException)
      {
        return true;
      }

      var exType = ex.GetType()
        .ToString();
      if (exType.Contains("System.Net.Http.WinHttpException"))
      {
        // The text checked comes from ToString, which includes the message and any inner
        // exceptions, not only Message.
        var x = ex.ToString();
        if (x.Contains("The operation timed out"))
        {
          return true;
        }

        if (x.Contains("The server name or address could not be resolved"))
        {
          return true;
        }
      }

      if (exType.Contains("WebException"))
      {
        if (ex.ToString()
          .Contains("The remote name could not be resolved:"))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Prefers the Message of an ApiResult JSON body. Otherwise it maps the status code to a fixed
    /// message, or falls back to the reason phrase.
    /// </summary>
    private static async Task<string> _GetDisplayErrorMessage(HttpResponseMessage responseMessage)
    {
      // Web api messages should only come from APIs via responseMessage
      string j = await HttpResponseHelper.GetBodyStringSafe(responseMessage);
      if (!j.IsNullEmptyOrWhiteSpace())
      {
        var apiResult = PerformSafe.PerformNoLog(() => JSONHelpers.Deserialize<ApiResult>(j));
        // An ApiResult with an empty or missing Message is ignored, and the status mapping is used
        // instead.
        if (apiResult != null && !apiResult.Message.IsNullOrEmpty())
        {
          return apiResult.Message;
        }
      }

      switch (responseMessage.StatusCode)
      {
        case HttpStatusCode.ProxyAuthenticationRequired:
          return
            "Oops, that didn't work! It looks like there's an issue with your anti-virus or firewall. You may need to contact your IT admin.";
        case HttpStatusCode.InternalServerError:
        case HttpStatusCode.BadGateway:
        case HttpStatusCode.ServiceUnavailable:
        case HttpStatusCode.GatewayTimeout:
          return "Oops, that didn't work! We're having a temporary server issue, please try again in a few minutes.";
        default:
          // Any other status, e.g. 404, returns the response's reason phrase, which can be null.
          return responseMessage.ReasonPhrase;
      }
    }

    /// <summary>
    /// Chooses the base URL. None exists only to be rejected by _BuildUrlFromApiRoute.
    /// </summary>
    protected enum UrlType
    {
      None   = 0,
      Server = 1,
      Cdn    = 2,
      Audit  = 3,
      Unified = 4
    }

    /// <summary>
    /// Example: route "diag" with Server gives GetServerUrlFromRoute("diag") + "/api/diag", while
    /// Cdn gives CdnUrl + "/diag" with no /api segment.
    /// </summary>
    protected string _BuildUrlFromApiRoute(string route, UrlType urlType)
    {
      switch (urlType)
      {
        case UrlType.Server:
          return _apiConstants.GetServerUrlFromRoute(route) + "/api/" + route;
        case UrlType.Cdn:
          return _apiConstants.CdnUrl + "/" + route;
        case UrlType.Audit:
          return _apiConstants.AuditUrl + "/api/" + route;
        case UrlType.Unified:
          return _apiConstants.WebServerUrl + "/api/" + route;
        case UrlType.None:
        default:
          throw new ArgumentOutOfRangeException(nameof(urlType), urlType, null);
      }
    }

    private void _AddHeaders(HttpHeaders headers, Guid correlationId, int currentRetryAttempt)
    {
      // If any Add throws, e.g. on a duplicate name, the lambda stops there, so later headers and
      // the mutators are skipped for that attempt. The exception is handed to PerformSafe with
      // this message.
      PerformSafe.Action(() =>
      {
        var applicationContext = _applicationContextProvider.GetContext();
        headers.Add("app-name", applicationContext.ApplicationName);
        headers.Add("machine-id", applicationContext.MachineId);
        headers.Add("app-version", applicationContext.ApplicationVersion?.ToString());
        headers.Add("ValvirelCorrelationId", correlationId.ToString());
        headers.Add("ValvirelRetryAttempt", currentRetryAttempt.ToString());
        headers.Add("client-session-id", ApplicationContext.ProcessKey.ToString());
        headers.Add("local-timestamp", _systemCalls.DateTimeOffsetNow.ToIsoDateTime());
        // Mutators run after the built-in headers on every attempt.
        _headerMutators.ForEach(h => h.EditHeaders(headers));
      }, "Error attaching web auth headers");
    }

    /// <summary>
    /// Returns null if loading threw or the store returned null. Otherwise it returns only the
    /// cookies whose add reported true, and that list is the baseline for change detection after
    /// the request.
    /// </summary>
    private ImmutableList<Cookie> _LoadAndAddCookiesSafe()
    {
      var loadedCookies = PerformSafe.Perform(() => _cookieStore.LoadCookies()?.ToImmutableList(),
        "Error loading cookies");
      if (loadedCookies == null)
      {
        return null;
      }

      var added = new List<Cookie>();
      foreach (var loadedCookie in loadedCookies)
      {
        var b = PerformSafe.Action(() => _webSystemCalls.AddCookie(_baseWebUri, loadedCookie), "Error adding cookies");
        if (b)
        {
          added.Add(loadedCookie);
        }
      }

      return added.ToImmutableList();
    }

    /// <summary>
    /// Compares the web client's cookies with the loaded baseline and saves them when they differ.
    /// CryptographicException is logged at Information, anything else at Error, and nothing
    /// propagates.
    /// </summary>
    private void _GetAndSaveCookiesIfUpdatedSafe(ImmutableList<Cookie> loadedCookies)
    {
      // Also stops cookie saving for requests that were already in flight when blocking was
      // requested.
      if (_blockNewRequestsAndCookies)
      {
        return;
      }

      var errorStr = "Error getting and saving cookies";


      try
      {
        var latestCookies = _webSystemCalls.GetCookies(_baseWebUri).ToImmutableList();
        if (_HaveCookiesUpdated(loadedCookies, latestCookies))
        {
          Log.Verbose("Cookies have updated. {previous} {updated}", ToCookieLogString(loadedCookies), ToCookieLogString(latestCookies));
          _cookieStore.SaveCookies(latestCookies);
        }
      }
      // Handle this error with Information log - and don't log to Sentry
      catch (CryptographicException e)
      {
        Log.Information(e, errorStr);
      }
      catch (Exception e)
      {
        Log.Error(e, errorStr);
      }

      string ToCookieLogString(ImmutableList<Cookie> cks)
      {
        if (cks == null)
          return "<null>";

        // Anonymise cookies to their value length and hash code - we only need to check if the cookie has updated - not what the contents are.
        var anonCookies = cks.ToImmutableArray(x =>
          new { x.Name, ValueLen = x.Value?.Length, ValueHash = x.Value?.GetHashCode() });
        return JSONHelpers.SerializeSimple(anonCookies);
      }
    }

    /// <summary>
    /// Reports a change when nothing was loaded but cookies now exist, or when the latest list
    /// differs in content or order from the loaded one. A null latest list counts as unchanged.
    /// </summary>
    private static bool _HaveCookiesUpdated(ImmutableList<Cookie> loadedCookies,
      ImmutableList<Cookie> latestCookies) =>
      (loadedCookies == null && latestCookies != null) // loaded none and new ones
      || (latestCookies != null && !latestCookies.SequenceEqual(loadedCookies));
  }
}
