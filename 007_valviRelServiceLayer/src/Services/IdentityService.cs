/*
 * Tracks whether the desktop client is logged in and which user and organisation it acts for,
 * keeping all of this in one latest-value state object. Login, logout and polling methods call the
 * API client, write a new user identity into that state on success, and reset it to unauthorised
 * on failure. Any failed response with a 401 that appears on the API client's result stream also
 * resets the state. Readers either take the latest value or subscribe to observables derived from
 * it, filtered to distinct changes. A background loop starts at the first authorised state and
 * pings the server on an interval to keep the session cookie alive.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using valviRel.Domain.ErrorHandling;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;
using Valvirel.Account.PublicDto;
using valviRel.Desktop.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Web.WebView2.Core;
using Serilog;
using System.Runtime.CompilerServices;
using static System.String;
using System.Reactive.Linq;

namespace valviRel.ServiceLayer.Services
{
    /// <summary>
    /// Serves both as the login entry point and as the holder of the current identity, so every
    /// login path and every state reader goes through the same _latestIdentityState.
    /// </summary>
    public class IdentityService : ILoginService, IMutableIdentityProvider

    {
        private readonly ISchedulerProvider _schedulerProvider;
        private readonly IApiClient _apiClient;
        private readonly IInterChainProcessService _interChainProcessService;
        private readonly ILocalPersistenceShared _localPersistenceShared;
        private readonly ISystemCalls _systemCalls;
        /// <summary>
        /// One handle for the API result subscription, the cookie refresh loop and the identity
        /// state, built once in the constructor so Dispose releases them together.
        /// </summary>
        private readonly IDisposable _dispose;

        /// <summary>
        /// Single source of the auth state. It starts as Unknown, so reads made before any poll or
        /// login see neither logged in nor logged out.
        /// </summary>
        private readonly LatestValueObservable<AuthorisedUserState> _latestIdentityState = LatestValueObservable.CreateObjectEquality(AuthorisedUserState.Unknown);

        /// <summary>
        /// An organisation picked by the user, kept apart from the server-derived organisation
        /// identity. It starts as null and is cleared by writing null.
        /// </summary>
        private readonly LatestValueObservable<ValviRelOrganisation> _latestManuallySelectedOrganisation = LatestValueObservable.CreateObjectEquality<ValviRelOrganisation>(default(ValviRelOrganisation));

        public IdentityService(ISchedulerProvider schedulerProvider,
            IApiClient apiClient,
            IInterChainProcessService interChainProcessService,
            ILocalPersistenceShared localPersistenceShared,
            ISystemCalls systemCalls)
        {
            _schedulerProvider = schedulerProvider;
            _apiClient = apiClient;
            _interChainProcessService = interChainProcessService;
            _localPersistenceShared = localPersistenceShared;
            _systemCalls = systemCalls;

            // Every API response is observed here on the thread pool, so a 401 from any request
            // can mark the user unauthorised, not only a 401 from a login call.
            var clientUnAuthedSub = _apiClient
                .GetObservableServerResults()
                .ObserveOn(schedulerProvider.ThreadPool)
                .Subscribe(_OnNextApiClientResult);

            // Set up at construction, but it does no work until the state first becomes
            // AuthorisedIdentity.
            var refresh = _GetCookieRefresh();

            _dispose = clientUnAuthedSub.Combine(refresh, _latestIdentityState);
        }

        public void Dispose()
        {
            _dispose.Dispose();
        }

        /// <summary>
        /// Delegates the check to the shared response handler rather than reading the cached state.
        /// </summary>
        public async Task<bool> IsLoggedIn()
        {
            return await ApiClientResponseHandler.IsLoggedInWithResponse(_apiClient);
        }

        public IObservable<AuthorisedUserState> PerformLoginWithObservableUserState()
        {
            // Polls every 3 seconds until the server gives a definite answer, then completes.
            var initialLoggedIn = _GetInitialLoggedIn();

            /*
             This has the effect of multicast, so this stream can be subscribed to multiple times
             while only making a single api call.
             Having this subscribed to will cause ongoing updates when the state changes
            */
            var loginResult = new[] { _latestIdentityState.LatestValue }.ToObservable()
                .Concat(initialLoggedIn)
                .Concat(_latestIdentityState.GetObservable(false))
                .DistinctUntilChangedByDeepPropertyWiseComparison();

            // Subscribers get the cached value first, then the first definite poll result, then
            // every later state change. The later changes are only subscribed after the poll
            // completes. The deep comparison drops repeats, so Unknown, Unknown,
            // AuthorisedIdentity arrives as Unknown, AuthorisedIdentity.
            return loginResult;
        }

        public IObservable<AuthorisedUserState> GetObservableUserState()
        {
            // Unlike PerformLoginWithObservableUserState, this starts no polling. It only mirrors
            // state changes made elsewhere.
            return _latestIdentityState.GetObservable(true)
                .DistinctUntilChangedByDeepPropertyWiseComparison();
        }

        public IObservable<AuthorisedStatus> PollAuthStatus()
        {
            // Polls every second for as long as something is subscribed and emits only when the
            // status value changes. Each poll also writes the shared state through
            // _GetIsLoggedInStatusFromPoll.
            var observable = _PollIsLoggedIn(TimeSpan.FromSeconds(1))
                .Select(x => x.AuthorisedStatus)
                .DistinctUntilChangedStruct();

            return observable;
        }

        public async Task<Result> LoginWithPassword(string username, string password)
        {
            var login = await _apiClient.Login(username, password);
            // _HandleLoginResult both updates the state and, on failure, turns the response into a
            // user-facing message.
            return await _HandleLoginResult(login);
        }

        public async Task<Result> LoginWithPasswordWith2FaForPlayWrightTests(string username, string password)
        {
            
            // Four server calls run in order: login, fetch-2fa, read the code back from the test
            // endpoint, then verify. Only a failure of the first call resets the state to
            // unauthorised; later failures return without touching it.
            var loginResultResponse= await _apiClient.LoginRequiring2Fa(username, password);

            if (!loginResultResponse.Success)
            {
                return _HandleLoginFailure(loginResultResponse);
            }

            // The login body is parsed here, but it is applied to the state only after
            // verification succeeds.
            var loginResult =
                await JSONHelpers.GetBodySafe<LoginResult>(loginResultResponse.Result,
                    null);

            // calling fetch-2fa endpoint is what puts the 2FA code in the database
            var fetch2faResponse = await _apiClient.Fetch2Fa();
            if (!fetch2faResponse.Success) return Result.Fail("Failed to fetch 2FA code.");



            // calling the end to end tests endpoint gets the 2FA code from the database
            var get2faCodeResponse = await _apiClient.GetEndToEndTests2FaCodeWithResponse();
            if (!get2faCodeResponse.Success) return Result.Fail("Failed to get 2FA code from end-to-end tests endpoint: " + get2faCodeResponse.Error);

            // When GetBodySafe returns null, accessCode is null and that null is passed on to
            // Verify2Fa.
            var accessCode =
                (await JSONHelpers.GetBodySafe<E2ETwoFactorCodeResponse>(get2faCodeResponse.Result))
                ?.AccessCode;
            
            var verify2faResponse = await _apiClient.Verify2Fa(accessCode);
            if (!verify2faResponse.Success) return Result.Fail("Failed to verify 2FA code.");

            // Only at this point is the user recorded as logged in and the ever-logged-in flag
            // set.
            _HandleLoginSuccess(loginResult);
            return Result.Succeed();
        }

        public async Task<bool> RequestRegisterOrPasswordlessLogin(string email)
        {
            // Only sends the request. No identity state changes here, whatever the outcome.
            var response = await _apiClient
                .RequestRegisterOrPasswordlessLogin(email, ProductType.Chain);

            return response.Success;

        }

        public async Task<bool> LoginWithPasswordless(string email, string token, PasswordlessType passwordlessType)
        {
            // Both cases use the same code login. The magic-link case wraps it in
            // WithMagicLinkNotify on the inter-process service. Any other enum value throws.
            switch (passwordlessType)
            {
                case PasswordlessType.MagicLink:
                {
                    return await _interChainProcessService
                        .WithMagicLinkNotify(() => _LoginWithCode(email, token));
                }
                case PasswordlessType.Code:
                {
                    return await _LoginWithCode(email, token);
                }
                default:
                {
                    throw new ArgumentOutOfRangeException(nameof(passwordlessType), passwordlessType, null);
                }
            }
        }

        public async Task<bool> LoginWithPasswordlessById(string applicationUserId, string token, PasswordlessType passwordlessType, string loginCorrelationId)
        {
            // Same split as LoginWithPasswordless, but the user is identified by id and the
            // correlation id is passed through to the API.
            switch (passwordlessType)
            {
                case PasswordlessType.MagicLink:
                {
                    return await _interChainProcessService
                        .WithMagicLinkNotify(() => _LoginWithCodeUsingUserId( applicationUserId,  token,  loginCorrelationId));
                }
                case PasswordlessType.Code:
                {
                    return await _LoginWithCodeUsingUserId( applicationUserId,  token,  loginCorrelationId);
                }
                default:
                {
                    throw new ArgumentOutOfRangeException(nameof(passwordlessType), passwordlessType, null);
                }
            }
        }

        public bool CanShowMagicLink()
        {
            // Returns the helper's result for writing the valviRelChain protocol through the
            // system-calls wrapper, so that write is repeated on each call.
            return MagicLinkHelper.WriteUriProtocolToRegistry(_systemCalls, "valviRelChain", "protocolLauncher");
        }

        public async Task<bool> Logout()
        {
            var result = await _apiClient.Logout();
            // If the server call fails, the local state is left as it was and the user still
            // appears logged in.
            if (!result.Success) return false;

            _UpdateUserStateUnAuthed();
            return true;
        }

        public UserIdentity GetUser()
        {
            // Falls back to Empty when the state or its user is null, so callers receive Empty
            // rather than null.
            return _latestIdentityState.LatestValue?.UserIdentity
                   ?? Shared.Classes.UserIdentity.Empty;
        }

        public OrganisationIdentity GetOrganisation()
        {
            return _latestIdentityState.LatestValue?.OrganisationIdentity
                ?? OrganisationIdentity.Empty;
        }

        public OrganisationStatus GetOrganisationStatus()
        {
            // Expects LatestValue to be set, which the Unknown initial value provides. Each
            // organisation field may still come through as null.
            var state = _latestIdentityState.LatestValue;

            return new OrganisationStatus(orgId: state.OrganisationIdentity?.ValviRelId,
                nationalCode: state.OrganisationIdentity?.NationalCode,
                altatecCdb: state.OrganisationIdentity?.AltatecCdb,
                status: state.OrganisationUserState?.Status);
        }

        public OrganisationUserRole? GetOrganisationUserRole()
        {
            // Null when no organisation user state has been set.
            return _latestIdentityState.LatestValue.OrganisationUserState?.Role;
        }

        public ValviRelOrganisation GetManuallySelectedOrganisation()
        {
            // Independent of the server-derived organisation that GetOrganisation returns.
            return _latestManuallySelectedOrganisation.LatestValue;
        }

        public IObservable<UserIdentity> GetObservableUser(bool withInitialValue = true)
        {
            // Maps a null user to Empty and then emits only when the selected reference differs
            // from the previous one.
            var result = _latestIdentityState
                .GetObservable(withInitialValue)
                .Select(x => x.UserIdentity ?? Shared.Classes.UserIdentity.Empty)
                .DistinctUntilChangedReference();

            return result;
        }

        public IObservable<OrganisationIdentity> GetObservableOrganisation(bool withInitialValue = true)
        {
            var result = _latestIdentityState
                .GetObservable(withInitialValue)
                .Select(x => x.OrganisationIdentity ?? OrganisationIdentity.Empty)
                .DistinctUntilChangedReference();

            return result;
        }

        public IObservable<OrganisationStatus> GetObservableOrganisationStatus(bool withInitialValue = true)
        {
            // Projects to a value tuple first so DistinctUntilChangedStruct compares the four
            // fields by value. For example, two states with the same id, code, status and cdb emit
            // once, and only then is a new OrganisationStatus built.
            var result = _latestIdentityState
                .GetObservable(withInitialValue)
                .Select(x =>
                    (
                        valviRelId: x.OrganisationIdentity?.ValviRelId,
                        nationalCode: x.OrganisationIdentity?.NationalCode,
                        status: x.OrganisationUserState?.Status,
                        cdb: x.OrganisationIdentity?.AltatecCdb
                    ))
                .DistinctUntilChangedStruct()
                .Select(x => new OrganisationStatus
                (
                    orgId: x.valviRelId,
                    nationalCode: x.nationalCode,
                    altatecCdb: x.cdb,
                    status: x.status
                ));

            return result;
        }

        public bool IsUserApproved()
        {
            var latestValue = _latestIdentityState.LatestValue;
            // A null state, a missing organisation state and any status other than Approved all
            // count as not approved.
            if (latestValue == null) return false;

            return latestValue.OrganisationUserState?.Status == OrganisationUserApprovalStatus.Approved;
        }

        public void UpdateUserPrincipalSystemName(string principalSystemName)
        {
            // Each of these updaters builds the new state from the current one through a With
            // method rather than replacing it wholesale.
            _latestIdentityState.UpdateFromExisting(exist => exist.WithUserPrincipalSystemName(principalSystemName));
        }

        public void UpdateOrganisationDefinition(OrganisationIdentity identity)
        {
            _latestIdentityState.UpdateFromExisting(x => x.WithOrganisationIdentity(identity));
        }

        public void UpdateOrganisationUserStatus(
            int organisationId,
            OrganisationUserApprovalStatus status,
            OrganisationUserRole role,
            bool organisationHasAdmins
        )
        {
            _latestIdentityState.UpdateFromExisting(x => x.WithOrganisationStatus(organisationId,status,role,organisationHasAdmins));
        }

        public void SetManuallySelectedOrganisation(ValviRelOrganisation organisation)
        {
            _latestManuallySelectedOrganisation.Update(organisation);
        }

        public void ClearManuallySelectedOrganisation()
        {
            // Null is the same cleared value the field starts with.
            _latestManuallySelectedOrganisation.Update(null);
        }

        #region Private Methods

        private void _OnNextApiClientResult(WrappedResult<HttpResponseMessage> result)
        {
            if (result.Success) return;

            // Successful responses are ignored. A failure matters only if it carries a 401,
            // because _FailedResponseToStatus maps everything else, including a missing response,
            // to Unknown.
            var authorisedStatus = _FailedResponseToStatus(result.Result).AuthorisedStatus;
            if (authorisedStatus != AuthorisedStatus.UnAuthorised)
            {
                return;
            }

            _UpdateUserStateUnAuthed();
        }

        private async Task<bool> _LoginWithCode(string email, string token)
        {
            var wrappedLoginResult = await _apiClient.LoginWithPasswordless(email, token);

            var res = await _HandleLoginResult(wrappedLoginResult);

            // Only the success flag is returned; the failure message from _HandleLoginResult is
            // dropped.
            return res.Success;
        }

        private async Task<bool> _LoginWithCodeUsingUserId(string applicationUserId, string token, string loginCorrelationId)
        {
            var wrappedLoginResult = await _apiClient.LoginWithPasswordlessById( applicationUserId, token, loginCorrelationId);

            var res = await _HandleLoginResult(wrappedLoginResult);

            return res.Success;
        }

        private IObservable<AuthorisedUserState> _GetInitialLoggedIn()
        {
            //               |   |   |   |   |   |   |   |   |   
            // PollIsLoggedIn-----1---2---3---------------------
            // Unknown---------1--------2---------3--------------
            // IL+------------111--------222-------333----------
            // ***************************************-IL+D------
            // Take(1)---------1-------------------------e-------
            var initialLoggedIn = _PollIsLoggedIn(TimeSpan.FromSeconds(3))
                .Where(x => x.AuthorisedStatus != AuthorisedStatus.Unknown)
                .Take(1);
            // Unknown results from failed polls are skipped, so the stream stays open until a
            // definite answer arrives. The first definite answer ends it and stops the 3-second
            // poll.
            return initialLoggedIn;
        }

        private IObservable<AuthorisedUserState> _PollIsLoggedIn(TimeSpan period)
        {
            // Each poll result is mapped to a state on the thread pool, and that mapping also
            // writes the shared state.
            return _apiClient.PollIsLoggedIn(period)
                .SelectAsync(_GetIsLoggedInStatusFromPoll, _schedulerProvider.ThreadPool);
        }

        private async Task<AuthorisedUserState> _GetIsLoggedInStatusFromPoll(WrappedResult<HttpResponseMessage> wrappedResult)
        {
            var response = await ApiClientResponseHandlerShared
                .MapWrappedResponseMessage<IsLoggedInResponse>(wrappedResult);

            if (!response.Success)
            {
                // A failed call returns a computed status without writing it to the shared state
                // here, so an unreachable server does not log the user out on this path.
                return _FailedResponseToStatus(response.Message);
            }

            var result = response.Result;
            if (!result.IsLoggedIn)
            {
                _UpdateUserStateUnAuthed();
            }
            else
            {
                _UpdateUserStateLoggedIn(
                    valviRelUserId: result.ValviRelUserId,
                    analyticsAuthenticatedUserIdentifier: result.AnalyticsUserIdentifier,
                    fullName: result.FullName,
                    email: result.Email
                );
            }

            // Returns the state after the update rather than a value built from this response
            // alone, so it also carries the organisation data and the principal system name.
            return _latestIdentityState.LatestValue;
        }

        // The server can communicate lack of identity in a few ways
        // 500 responses are also possible, because so is writing bad code
        private static AuthorisedUserState _FailedResponseToStatus(HttpResponseMessage httpResponseMessage)
        {
            // Only an explicit 401 means unauthorised. A null response, a 500 or any other code
            // gives Unknown.
            var status = httpResponseMessage?.StatusCode == HttpStatusCode.Unauthorized
                ? AuthorisedUserState.UnAuthorised
                : AuthorisedUserState.Unknown;

            return status;
        }

        private async Task<Result> _HandleLoginResult(
            WrappedResult<HttpResponseMessage> wrappedLoginResult,
            [CallerMemberName] string caller = null)
        {
            // CallerMemberName fills caller with the calling method's name, which is passed on for
            // the log context in _UpdateUserStateUnAuthed.
            if (!wrappedLoginResult.Success)
            {
                return _HandleLoginFailure(wrappedLoginResult, caller);
            }

            // The body is read only once success is known, and its fields feed the identity
            // update.
            var loginResult = await JSONHelpers.GetBodySafe<LoginResult>(wrappedLoginResult.Result);

            _HandleLoginSuccess(loginResult);

            return Result.Succeed();
        }


        private Result _HandleLoginFailure(
            WrappedResult<HttpResponseMessage> wrappedLoginResult,
            [CallerMemberName] string caller = null)
        {
            // The state is reset before the message is chosen, so any login failure also logs out
            // a user who was logged in before.
            _UpdateUserStateUnAuthed(caller);

            if (wrappedLoginResult.Result != null && wrappedLoginResult.Result.StatusCode == HttpStatusCode.Unauthorized)
            {
                return Result.Fail("Please check your email and/or password is correct.");
            }

            // With a response, the detail is its status code, such as "status code
            // InternalServerError". With no response, the wrapped error text is used instead.
            var errorInformation = wrappedLoginResult.Result != null
                ? $"status code {wrappedLoginResult.Result.StatusCode}"
                : wrappedLoginResult.Error;

            return Result.Fail($"Looks like we're having trouble talking to our server. " +
                "This could be caused by anti-virus. Please contact valviRel support.. \n " +
                $"Details: {errorInformation}");
        }

        private void _HandleLoginSuccess(LoginResult loginResult)
        {
            _UpdateUserStateLoggedIn(
                valviRelUserId: loginResult.ValviRelUserId,
                analyticsAuthenticatedUserIdentifier: loginResult.AnalyticsUserIdentifier,
                fullName: loginResult.FullName,
                email: loginResult.Email
            );

            // Set only after the identity has been stored.
            _localPersistenceShared.SetUserHasEverLoggedIn();
        }

        private void _UpdateUserStateLoggedIn(
            string valviRelUserId,
            string analyticsAuthenticatedUserIdentifier,
            string fullName,
            string email
            )
        {
            _latestIdentityState.UpdateFromExisting(
                x =>
                {
                    // Keeps the principal system name from the existing identity, since login
                    // responses do not supply it. A name set through UpdateUserPrincipalSystemName
                    // therefore survives a re-login.
                    var principalSystemName = x.UserIdentity?.PrincipalSystemName;

                    var authedUser = new UserIdentity(valviRelUserId, analyticsAuthenticatedUserIdentifier, fullName, email, principalSystemName);

                    return x.WithAuthorisedUserIdentity(authedUser);
                });
        }

        private void _UpdateUserStateUnAuthed([CallerMemberName]string context = null)
        {
            // Logs only on a move out of AuthorisedIdentity. The update itself always runs,
            // including repeated UnAuthorised writes.
            if (_latestIdentityState.LatestValue.AuthorisedStatus == AuthorisedStatus.AuthorisedIdentity)
            {
                Log.Information($"Logged-in Client is has become Unauthorised. Context: {{context}}", context);
            }
            _latestIdentityState.Update(AuthorisedUserState.UnAuthorised);
        }

        /// <summary>
        /// Waits for the first authorised state, fetches the refresh interval once, then pings the
        /// authed heartbeat each interval while the status is authorised.
        /// </summary>
        private IDisposable _GetCookieRefresh()
        {
            // The server will not update the cookie refresh time in the absence of any requests from the client.
            // This was changed (by accident) from how we operated on apps-services, but somehow it is better to
            // touch the server to refresh the cookie, so we spam it with some requests.
            var ticks = _latestIdentityState
                .GetObservable(false)
                .Where(x => x.AuthorisedStatus == AuthorisedStatus.AuthorisedIdentity)
                .Take(1)
                .SelectMany(_ =>
                    Observable
                    .FromAsync(async () =>
                   {
                       // A failed call or a missing field in the reply falls back to 30 minutes.
                       var response = await _apiClient.GetHeartbeatInterval();
                       var refreshTimespan = (await ApiClientResponseHandlerShared.MapWrappedResponseMessage<HeartBeatData>(response, "_GetCookieRefresh"))?.Result?.CookieRefreshTimeSpan?.ToTimeSpan() ?? TimeSpan.FromMinutes(30);
                       // Adds two seconds, so a 30-minute interval gives a ping every 30 minutes
                       // and 2 seconds.
                       var refreshTimespanWithMargin = refreshTimespan.Add(TimeSpan.FromSeconds(2));
                       return refreshTimespanWithMargin;
                   }, _schedulerProvider.ThreadPool))
                .SelectMany(refresh => Observable.Interval(refresh, _schedulerProvider.ThreadPool));

            // Status changes gate the interval ticks below.
            var authStatus = _latestIdentityState
                .GetObservable(false)
                .Select(x => x.AuthorisedStatus)
                .DistinctUntilChangedStruct();

            // CombineLatest re-emits on status changes as well as on ticks, so a return to
            // AuthorisedIdentity also triggers a ping. TakeWhile ends the whole loop on the first
            // null response or 5xx, and nothing here starts it again.
            var disposableCookieRefresh =
                ticks
                    .CombineLatest(authStatus, (tick, auth) => auth)
                    .Where(x => x == AuthorisedStatus.AuthorisedIdentity)
                    .SelectAsync(_ => _apiClient.PingAuthedHeartbeat(), _schedulerProvider.ThreadPool)
                    .TakeWhile(x => x.Result != null && (int)x.Result.StatusCode < 500)
                    .Run();
            return disposableCookieRefresh;
        }

        #endregion Private Methods
    }
}
