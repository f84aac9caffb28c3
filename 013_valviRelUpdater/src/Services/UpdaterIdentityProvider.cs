/*
 * Reports identity for the updater from values stored in local persistence alone. The user and
 * organisation ids are reread on every call. Each observable is a one-element array turned into a
 * sequence, so it emits the current value once and completes rather than tracking later changes.
 * Auth status is always authorised, the role is always Member and the user is never approved.
 */
using System;
using System.Reactive.Linq;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;

namespace valviRel.Updater.Services;

public class UpdaterIdentityProvider : IIdentityProvider
{
    private readonly ILocalPersistenceShared _localPersistence;

    public UpdaterIdentityProvider(ILocalPersistenceShared localPersistence)
    {
        _localPersistence = localPersistence;
    }

    public IObservable<AuthorisedUserState> GetObservableUserState()
    {
        return new[] { AuthorisedUserState.AuthorisedIdentity(_LoadUserIdentity(), _LoadOrganisationIdentity(), null) }.ToObservable();
    }

    public IObservable<AuthorisedStatus> PollAuthStatus()
    {
        // Always reports the authorised status, with no polling.
        return new[] { AuthorisedStatus.AuthorisedIdentity }.ToObservable();
    }

    public UserIdentity? GetUser()
    {
        return _LoadUserIdentity();
    }

    public OrganisationIdentity? GetOrganisation()
    {
        return _LoadOrganisationIdentity();
    }

    public OrganisationStatus GetOrganisationStatus()
    {
        return _GetOrgIdStatus();
    }

    public OrganisationUserRole? GetOrganisationUserRole()
    {
        return OrganisationUserRole.Member;
    }

    /// <summary>
    /// The updater has no organisation picker, so nothing is ever selected by hand.
    /// </summary>
    public ValviRelOrganisation? GetManuallySelectedOrganisation()
    {
        return null;
    }

    /// <summary>
    /// withInitialValue is ignored here and in the two methods below; the stored value is always
    /// emitted.
    /// </summary>
    public IObservable<UserIdentity?> GetObservableUser(bool withInitialValue = true)
    {
        return new[] { _LoadUserIdentity() }.ToObservable();
    }

    public IObservable<OrganisationIdentity?> GetObservableOrganisation(bool withInitialValue = true)
    {
        return new[] { _LoadOrganisationIdentity() }.ToObservable();
    }

    public IObservable<OrganisationStatus> GetObservableOrganisationStatus(bool withInitialValue = true)
    {
        return new[] { _GetOrgIdStatus() }.ToObservable();
    }

    public bool IsUserApproved()
    {
        return false;
    }

    private UserIdentity? _LoadUserIdentity()
    {
        return UserIdentity.FromValviRelId(_localPersistence.LoadValviRelUserId());
    }

    private OrganisationIdentity? _LoadOrganisationIdentity()
    {
        return OrganisationIdentity.FromId(_GetOrgId());
    }

    private OrganisationStatus _GetOrgIdStatus()
    {
        // Only the organisation id is filled in; the other three status fields are left null.
        return new OrganisationStatus(_GetOrgId(), null, null, null);
    }

    /// <summary>
    /// Shared by the organisation identity and the organisation status, so both reflect the same
    /// stored id at the time of each call.
    /// </summary>
    private int? _GetOrgId()
    {
        return _localPersistence.LoadValviRelOrgId();
    }
}
