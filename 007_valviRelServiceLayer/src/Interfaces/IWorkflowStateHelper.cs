/*
 * Declares access to consultation state keyed by SessionKey. It can get or create the state, read
 * it, observe whether its model can be edited, run one-way update commands through callbacks, and
 * clone or clear a session.
 */
using System;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Threading.Tasks;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using SessionKey = valviRel.Domain.SessionKey;

namespace valviRel.ServiceLayer.Interfaces
{
  public interface IWorkflowStateHelper
  {
    IReadConsultationState GetCreateConsultationState(SessionKey sessionKey, SystemContext systemContext);

    IReadConsultationState GetConsultationState(SessionKey sessionKey);

    IObservable<bool> CanEditModelData(SessionKey sessionKey);

    ImmutableArray<IOneWayUpdateConsultationState> GetOneWayUpdateConsultationStates();

    IWorkflowCommandStack GetCommandStack(SessionKey sessionKey);

    /// <summary>
    /// Updates go through a callback that receives IOneWayUpdateConsultationState, and each call
    /// passes blockGlobalEditing.
    /// </summary>
    void WithOneWayCommand(SessionKey sessionKey, System.Action<IOneWayUpdateConsultationState> fnUpdate, bool blockGlobalEditing);

    Task WithOneWayCommandAsync(SessionKey sessionKey, System.Func<IOneWayUpdateConsultationState, Task> fnUpdate, bool blockGlobalEditing);

    /// <summary>
    /// The generic form also takes a defaultFailValue of the callback's result type.
    /// </summary>
    Task<T> WithOneWayCommandAsync<T>(SessionKey sessionKey, System.Func<IOneWayUpdateConsultationState, Task<T>> fnUpdate, T defaultFailValue, bool blockGlobalEditing);

    /// <summary>
    /// CloneModel and ClearSession report their outcome as a bool.
    /// </summary>
    bool CloneModel(SessionKey existingKey, SessionKey newKey);

    bool ClearSession(SessionKey sessionKey);
  }
}
