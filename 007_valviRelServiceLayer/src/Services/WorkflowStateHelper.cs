/*
 * Gives services keyed access to per-session workflow models held in a repository. Each public
 * SessionKey is turned into a fresh domain key that carries only its PublicKey. A model is created
 * through the model factory and gets a consultation state from the state factory, but only when a
 * system context is available. The one-way command methods all share one private path. That path
 * finds the session's command stack and consultation state, then runs the caller's update inside a
 * one-way command scope, optionally under an edit blocker. CloneModel reuses the same creation
 * steps and then copies captured state data across.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;
using SessionKey = valviRel.Domain.SessionKey;

namespace valviRel.ServiceLayer.Services
{
    public class WorkflowStateHelper : IWorkflowStateHelper
    {
        private readonly IWorkflowModelFactory _workflowModelFactory;
        private readonly IWorkflowModelRepository _modelRepository;
        private readonly IConsultationStateFactory _consultationStateFactory;

        public WorkflowStateHelper(IWorkflowModelFactory workflowModelFactory, IWorkflowModelRepository modelRepository , IConsultationStateFactory consultationStateFactory)
        {
            _workflowModelFactory = workflowModelFactory;
            _modelRepository = modelRepository;
            _consultationStateFactory = consultationStateFactory;
        }

        public IReadConsultationState GetCreateConsultationState(SessionKey sessionKey, SystemContext systemContext)
        {
            // The context is wrapped in a function, so it is only read when a consultation state
            // actually has to be registered.
            return _GetCreateConsultationState(sessionKey, () => systemContext);
        }

        public IReadConsultationState GetConsultationState(SessionKey sessionKey)
        {
            if (sessionKey == null)
            {
                return null;
            }

            // Returns null when the repository has no model state for the key, as well as for a
            // null key.
            return _modelRepository.GetModelState(_CreateDomainKey(sessionKey))?.ReadConsultationState;
        }

        /// <summary>
        /// Gets observable of when workflow state is in editable phase - that commands can be excuted to edit data
        /// </summary>
        public IObservable<bool> CanEditModelData(SessionKey sessionKey)
        {
            // When the repository gives no observable, an empty one is returned, so subscribers
            // see an immediate completion instead of a null.
            return _modelRepository.GetCanEditDataObservable(_CreateDomainKey(sessionKey)) ?? Observable.Empty<bool>();
        }

        /// <summary>
        /// Get a list of all edited states between clients to keep ui/pages up to date
        /// </summary>
        public ImmutableArray<IOneWayUpdateConsultationState> GetOneWayUpdateConsultationStates()
        {
            // Models whose workflow state has no consultation state yet are dropped rather than
            // returned as nulls.
            return _modelRepository.GetAllModels()
                .Select(x => x.WorkflowState.ConsultationState)
                .WhereNotNull()
                .ToImmutableArray<IOneWayUpdateConsultationState>();
        }

        /// <summary>
        /// Get the command stack for a given transaction
        /// </summary>
        public IWorkflowCommandStack GetCommandStack(SessionKey sessionKey)
        {
            if (sessionKey == null)
            {
                return null;
            }

            return _modelRepository.GetCommandStack(_CreateDomainKey(sessionKey));
        }

        public void WithOneWayCommand(SessionKey sessionKey, Action<IOneWayUpdateConsultationState> fnUpdate, bool blockGlobalEditing)
        {
            // The synchronous action is wrapped in an already-completed task, and the shared path
            // is waited on. The call returns only after fnUpdate has run or the path returned
            // early with Unit.
            _WithOneWayCommand(sessionKey, s => {
                fnUpdate(s);
                return Task.FromResult(Unit.Instance);
            }, Unit.Instance, blockGlobalEditing).Wait();
        }

        public Task WithOneWayCommandAsync(SessionKey sessionKey, Func<IOneWayUpdateConsultationState, Task> fnUpdate, bool blockGlobalEditing)
        {
            // Adapts the untyped async update to the generic path, using Unit as both the result
            // and the fail value.
            return _WithOneWayCommand(
                sessionKey,
                async x => {
                    await fnUpdate(x);
                    return Unit.Instance;
                },
                Unit.Instance, blockGlobalEditing);
        }

        /// <summary>
        /// Runs fnUpdate on the consultation state inside a one way command
        /// </summary>
        /// <param name="sessionKey"></param>
        /// <param name="fnUpdate"></param>
        /// <param name="defaultFailValue"></param>
        /// <param name="blockGlobalEditing"></param>
        /// <returns>the result of fnUpdate, or defaultFailValue when there is no state to update</returns>
        public Task<T> WithOneWayCommandAsync<T>(SessionKey sessionKey, Func<IOneWayUpdateConsultationState, Task<T>> fnUpdate, T defaultFailValue, bool blockGlobalEditing)
        {
            return _WithOneWayCommand(sessionKey, fnUpdate, defaultFailValue, blockGlobalEditing);
        }

        /// <summary>
        /// Creates the model for newKey with the existing session's system context and applies the
        /// existing model's captured state to it. False when either key is null or the existing
        /// session has no consultation state.
        /// </summary>
        public bool CloneModel(SessionKey existingKey, SessionKey newKey)
        {
            if (existingKey == null || newKey == null)
            {
                return false;
            }

            var existing = _modelRepository.GetModelState(_CreateDomainKey(existingKey));
            var context = existing?.ConsultationState?.SystemContext;
            if (context == null)
            {
                return false;
            }

            // The factory given here builds the model and registers a consultation state that
            // reuses the existing session's system context.
            var model = _modelRepository.GetCreateModel(_CreateDomainKey(newKey), k =>
            {
                var created = _CreateModel(k);
                _RegisterConsultationState(k, created, () => context);
                return created;
            });
            if (model == null)
            {
                return false;
            }

            // The existing model's captured state data is applied to whatever model the repository
            // returned for newKey.
            model.WorkflowState.ApplyStateData(existing.CaptureStateData());
            return true;
        }

        public bool ClearSession(SessionKey sessionKey)
        {
            // A null key short-circuits to false without touching the repository.
            return sessionKey != null && _modelRepository.ClearState(_CreateDomainKey(sessionKey));
        }

        private IReadConsultationState _GetCreateConsultationState(SessionKey sessionKey, Func<SystemContext> fnCreateContext)
        {
            if (sessionKey == null)
            {
                return null;
            }
            var key = _CreateDomainKey(sessionKey);
            var model = _modelRepository.GetCreateModel(key, k => 
                _CreateWithConsultationState(k, fnCreateContext));

            if (model == null)
            {
                return null;
            }

            // A model can exist without a consultation state, because _RegisterConsultationState
            // skips registration when the context function returns null. This retries registration
            // with the caller's context.
            if (model.WorkflowState.ConsultationState == null)
            {
                _RegisterConsultationState(key, model, fnCreateContext);
            }

            return model.WorkflowState.ReadConsultationState;
        }

        /// <summary>
        /// Returns defaultFailValue without calling fnUpdate in three cases: the key is null, there
        /// is no command stack, or the model has no consultation state.
        /// </summary>
        private async Task<T> _WithOneWayCommand<T>(SessionKey sessionKey, Func<IOneWayUpdateConsultationState, Task<T>> fnUpdate, T defaultFailValue, bool blockGlobalEditing)
        {
            if (sessionKey == null)
            {
                return defaultFailValue;
            }

            var key = _CreateDomainKey(sessionKey);

            var cmdStack = _modelRepository.GetCommandStack(key);

            if (cmdStack == null)
            {
                return defaultFailValue;
            }

            var state = _modelRepository.GetModelState(key)?.ConsultationState;
            if (state == null)
            {
                return defaultFailValue;
            }

            // Put the editing process inside this one way command
            using (cmdStack.WithOneWayCommand())
            {
                if (blockGlobalEditing)
                {
                    // Don't allow UI experiences to interrupt the flow
                    using (_modelRepository.GetEditBlocker(key))
                    {
                        return await fnUpdate(state);
                    }
                }
                else
                {
                    return await fnUpdate(state);
                }
            }
        }

        /// <summary>
        /// SessionKey here is an alias for the domain type, so this builds a new instance that
        /// copies only PublicKey from the given key.
        /// </summary>
        private static valviRel.Domain.SessionKey _CreateDomainKey(SessionKey sessionKey)
        {
            if (sessionKey == null)
            {
                return null;
            }
            return new valviRel.Domain.SessionKey(sessionKey.PublicKey);
        }

        /// <summary>
        /// Used as the repository's creation factory, so a newly created model gets its
        /// consultation state straight away when a context is available.
        /// </summary>
        private IWorkflowModel _CreateWithConsultationState(ISessionKey key, Func<SystemContext> fnCreateContext)
        {
            var model = _CreateModel(key);
            _RegisterConsultationState(key, model, fnCreateContext);
            return model;
        }

        private IWorkflowModel _CreateModel(ISessionKey sessionKey)
        {
            return _workflowModelFactory.Create(sessionKey);
        }

        /// <summary>
        /// When the context function returns null, the model is left with no consultation state,
        /// and later callers that check ConsultationState treat the session as not ready.
        /// </summary>
        private void _RegisterConsultationState(ISessionKey key, IWorkflowModel model, Func<ISystemContext> fnCreateContext)
        {
            var createdContext = fnCreateContext();
            if (createdContext == null)
            {
                return;
            }

            var state = _consultationStateFactory.CreateState(key, createdContext);
            model.WorkflowState.RegisterConsultationState(state);
        }
    }
}
