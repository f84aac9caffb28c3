/*
 * Turns the raw `WrappedResult<HttpResponseMessage>` values returned by `IApiClientShared` calls
 * into typed `WrappedHttpResult<T>` values. Each typed result keeps the response message for later
 * status-code reporting. Client-call extensions pass their task to `Map`, which awaits it and
 * hands the result to `_MapWrappedResponseMessage` for body deserialization; `MapBool` parses a
 * plain-text boolean body instead. The version-validity observables build on those mapped calls
 * and emit only when the server answers successfully with a verdict other than Valid. Mapping runs
 * inside a `PushProperty` scope named "DeserializationCaller" that holds the calling member's
 * name.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading.Tasks;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Constants;
using valviRel.Shared.DTO;
using valviRel.Shared.Extensions;
using Serilog;

namespace valviRel.ServiceLayer.Services
{
    /// <summary>
    /// Factory helpers: `Success` stores empty error and helper text, and the four-argument `Fail`
    /// keeps a dto alongside the failure, as used for conflict bodies.
    /// </summary>
    public static class WrappedHttpResult
    {
        public static WrappedHttpResult<T> Success<T>(T dto, HttpResponseMessage message) => new WrappedHttpResult<T>(true, "", "", dto, message);
        public static WrappedHttpResult<T> Fail<T>(string error, string helperText, HttpResponseMessage message) => new WrappedHttpResult<T>(false, error, helperText, default(T), message);
        public static WrappedHttpResult<T> Fail<T>(string error, string helperText, HttpResponseMessage message, T dto) => new WrappedHttpResult<T>(false, error, helperText, dto, message);
    }

    /// <summary>
    /// Keeps the originating `HttpResponseMessage` next to the mapped result so status code and
    /// headers stay reachable after mapping; the message may be null.
    /// </summary>
    public class WrappedHttpResult<T> : WrappedResult<T>
    {
        public WrappedHttpResult(bool success, string error, string helperText, T result, HttpResponseMessage message) : base(success, error, helperText, result)
        {
            Message = message;
        }
        public HttpResponseMessage Message { get; }
    }

    public static class ApiClientResponseHandlerShared
    {
        /// <summary>
        /// The typed overload reads the stored `Message`, while the raw overload below reads the
        /// message held in `Result`.
        /// </summary>
        public static string ToStatusCodeError<T>(this WrappedHttpResult<T> result, string nonStatusCodeError = "Server Unavailable") => _ToStatusErrorCode(result, x => x.Message, nonStatusCodeError);
        public static string ToStatusCodeError(this WrappedResult<HttpResponseMessage> result, string nonStatusCodeError = "Server Unavailable") => _ToStatusErrorCode(result, x => x.Result, nonStatusCodeError);

        /// <summary>
        /// Gives null for a success and `nonStatusCodeError` when the result or its message is null
        /// (no response to report); otherwise the numeric code, e.g. NotFound gives "Status Code:
        /// 404".
        /// </summary>
        private static string _ToStatusErrorCode<T>(T result, Func<T, HttpResponseMessage> fnGetMessage, string nonStatusCodeError) where T : Result
        {
            if (result == null) return nonStatusCodeError;
            if (result.Success) return null;
            var message = fnGetMessage(result);
            if (message == null) return nonStatusCodeError;
            return $"Status Code: {(int)message.StatusCode}";
        }

        public static Task<WrappedHttpResult<ChainVersionResponse>> GetChainVersionWithResponse(this IApiClientShared apiClient) => Map<ChainVersionResponse>(apiClient.GetChainVersion());
        public static Task<WrappedHttpResult<UpdaterVersionResponse>> GetUpdaterVersionDataWithResponse(this IApiClientShared apiClient) => Map<UpdaterVersionResponse>(apiClient.GetUpdaterVersionData());

        /// <summary>
        /// Uses `ClientVersions.IsNotLocalBuildVersion` as the gate, so versions it rejects never
        /// reach the server.
        /// </summary>
        public static IObservable<Unit> GetIsChainVersionUnsupportedForOrganisationObservable(this IApiClientShared apiClient, IScheduler scheduler, int organisationId, Version version)
        {
            return _GetIsChainVersionUnsupportedObservable(scheduler, version, ClientVersions.IsNotLocalBuildVersion, v => apiClient.GetIsChainVersionValidForOrganisationWithResponse(organisationId, v));
        }

        public static IObservable<Unit> GetIsChainVersionUnsupportedUnauthedObservable(this IApiClientShared apiClient, IScheduler scheduler, Version version, Func<Version, bool> fnShouldQueryServerForVersion)
        {
            return _GetIsChainVersionUnsupportedObservable(scheduler, version, fnShouldQueryServerForVersion, apiClient.GetIsChainVersionValidUnauthedWithResponse);
        }

        private static IObservable<Unit> _GetIsChainVersionUnsupportedObservable(IScheduler scheduler, Version version, Func<Version, bool> fnShouldQueryServerForVersion, Func<Version, Task<WrappedHttpResult<VersionValidityResponse>>> fnGetVersionValidResponse)
        {
            // A null version or a false gate completes at once with no items, which subscribers
            // read as "not reported unsupported".
            if (version == null || !fnShouldQueryServerForVersion(version)) return Observable.Empty<Unit>();

            // `FromAsync` starts the request on subscription, on the given scheduler. Failed
            // requests are dropped rather than counted as unsupported, and a successful result
            // with a null `Result` gives a null `Validity`, which is not Valid and so emits.
            return Observable
                .FromAsync(() => fnGetVersionValidResponse(version), scheduler)
                .Where(x => x.Success)
                .Select(x => x.Result?.Validity)
                .Where(x => x != VersionValidityResponse.VersionValidity.Valid)
                .Select(_ => Unit.Instance);
        }


        /// <summary>
        /// `CallerMemberName` fills `caller` with the invoking member, e.g.
        /// `GetChainVersionWithResponse`, which becomes the deserialization context.
        /// </summary>
        public static Task<WrappedHttpResult<T>> Map<T>(Task<WrappedResult<HttpResponseMessage>> taskResult, [CallerMemberName] string caller = null)
        {
            return _Map<T, T>(taskResult, FuncCreator.PassThrough<T>, caller);
        }

        private static async Task<WrappedHttpResult<TOut>> _Map<TDto, TOut>(Task<WrappedResult<HttpResponseMessage>> taskResult, Func<TDto, TOut> fnResultMap, string callerContext)
        {
            // The client task is awaited before any mapping, so an exception it throws reaches the
            // caller unchanged.
            var result = await taskResult;
            return await _MapWrappedResponseMessage(result, fnResultMap, callerContext);
        }

        /// <summary>
        /// A failed request, or a body that `TryParseBool` cannot parse (including a missing body),
        /// yields a failed result that still carries the response message.
        /// </summary>
        public static async Task<WrappedHttpResult<bool>> MapBool(Task<WrappedResult<HttpResponseMessage>> taskResult, string callerContext)
        {
	        using (PushProperty.Push("DeserializationCaller", callerContext))
	        {
		        var result = await taskResult;
		        var responseMessage = result.Result;
		        if (!result.Success) return _ToError<bool>(result, responseMessage);
		        // Null when the message or its content is null, which then fails the parse below.
		        var rawBody = await HttpResponseHelper.GetBodyStringSafe(responseMessage);
		        var parsedBody = rawBody.TryParseBool();
		        return parsedBody != null ? WrappedHttpResult.Success(parsedBody.Value, responseMessage) : _ToError<bool>(result, responseMessage);
	        }
        }

        public static Task<WrappedHttpResult<TOut>> MapWrappedResponseMessage<TOut>(WrappedResult<HttpResponseMessage> result, [CallerMemberName] string caller = null) where TOut : class
        {
            return _MapWrappedResponseMessage<TOut, TOut>(result, FuncCreator.PassThrough<TOut>, caller);
        }

        public static Task<WrappedHttpResult<VersionValidityResponse>> GetIsChainVersionValidUnauthedWithResponse(this IApiClientShared apiClient, Version chainVersion) => Map<VersionValidityResponse>(apiClient.GetIsChainVersionValidUnauthed(chainVersion));
        public static Task<WrappedHttpResult<VersionValidityResponse>> GetIsChainVersionValidForOrganisationWithResponse(this IApiClientShared apiClient, int organisationId, Version chainVersion) => Map<VersionValidityResponse>(apiClient.GetIsChainVersionValidForOrganisation(organisationId, chainVersion));

        private static async Task<WrappedHttpResult<TOut>> _MapWrappedResponseMessage<TDto, TOut>(WrappedResult<HttpResponseMessage> result, Func<TDto, TOut> fnResultMap, string callerContext)
        {
	        using (PushProperty.Push("DeserializationCaller", callerContext))
	        {
		        // On success the body must deserialize; a null dto is logged and turned into a
		        // failure that copies the original error fields.
		        if (result.Success)
		        {
			        var dto = await result.Result.GetBodySafe<TDto>();
			        if (dto == null)
			        {
				        Log.Error("Could not get item of type {type} from body of response", typeof(TDto));
				        return WrappedHttpResult.Fail<TOut>(result.Error, result.HelperText, result.Result);
			        }

			        return WrappedHttpResult.Success(fnResultMap(dto), result.Result);
		        }

		        // A failed 409 Conflict with a JSON content type still has its body read, so the
		        // caller gets the server's dto with the failure. A 409 sent as text/plain falls
		        // through to the plain failure with a default item.
		        if (result.Result?.StatusCode == HttpStatusCode.Conflict &&
		            result.Result.Content?.Headers.ContentType?.MediaType == "application/json")
		        {
			        var dto = await result.Result.GetBodySafe<TDto>();
			        var item = dto == null ? default(TOut) : fnResultMap(dto);
			        return WrappedHttpResult.Fail(result.Error, result.HelperText, result.Result, item);
		        }

		        // Every other failure, including a null response message, carries no item.
		        return WrappedHttpResult.Fail<TOut>(result.Error, result.HelperText, result.Result);
	        }
        }

        private static WrappedHttpResult<T> _ToError<T>(WrappedResult<HttpResponseMessage> result, HttpResponseMessage responseMessage)
        {
	        return WrappedHttpResult.Fail<T>(result.Error, result.HelperText, responseMessage);
        }
    }

    public static class HttpResponseHelper
    {
	    public static async Task<string> GetBodyStringSafe(HttpResponseMessage response)
	    {
		    // Null-tolerant: a null response or null content gives null instead of throwing.
		    return response?.Content == null ? null : await response.Content.ReadAsStringAsync();
	    }
    }
}
