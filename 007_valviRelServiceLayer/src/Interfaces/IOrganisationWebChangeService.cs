/*
 * Declares a service that turns organisation change pushes into observables: a disconnect stream,
 * a generic combiner of pushes and reconnect data for a change type, and a tick stream for a
 * change type.
 */
using System;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.HubClients;
using valviRel.Shared.DTO;

namespace valviRel.ServiceLayer.Interfaces
{
  public interface IOrganisationWebChangeService
  {
    IObservable<Unit> GetObservableDisconnect();
    /// <summary>
    /// T must derive from HubReconnectDataBase and TProp must be a reference type.
    /// fnGetWebStateFromOrgId fetches state by integer org id, fnGetProperty extracts TProp from
    /// reconnect data, and the comparer defaults to null.
    /// </summary>
    IObservable<TProp> CombinePushesAndReconnect<T, TProp>(OrganisationChangeType type, bool requiresApprovedUser, Func<int, Task<TProp>> fnGetWebStateFromOrgId, Func<IOrganisationClient, IObservable<T>> fnGetReconnectPush, Func<T, TProp> fnGetProperty, Func<TProp, TProp, bool> fnOverrideAreReconnectAndServerSame = null)
        where T : HubReconnectDataBase
        where TProp : class;

    IObservable<Unit> GetObservableTicksOnTypePush(OrganisationChangeType type, bool initialTickWhenOrgKnown, bool tickOnReconnect);
  }
}
