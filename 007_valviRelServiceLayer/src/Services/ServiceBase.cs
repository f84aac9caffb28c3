/*
 * Base for services that read or change a session's consultation state through the workflow state
 * helper. Read helpers look up the state for a session key and map it to a value, falling back to
 * a default. Command helpers look up the session's command stack and run the caller's function on
 * the model's consultation state through that stack.
 */
using System;
using System.Reactive.Linq;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;

using Serilog;
using valviRel.Domain;
using SessionKey = valviRel.Domain.SessionKey;

namespace valviRel.ServiceLayer.Services
{
	public abstract class ServiceBase
	{
		protected readonly IWorkflowStateHelper _workflowStateHelper;

		protected ServiceBase(IWorkflowStateHelper workflowStateHelper)
		{
			_workflowStateHelper = workflowStateHelper;
		}

		/// <summary>
		/// The fallback is an empty observable, so a missing state gives subscribers a sequence
		/// that completes with no items, not null.
		/// </summary>
		protected IObservable<T> _PerformMapOnConsultationStateObservable<T>(SessionKey sessionKey, Func<IReadConsultationState, IObservable<T>> fnMap, bool expectStateExists = true)
		{
			return _PerformMapOnConsultationState(sessionKey, fnMap, Observable.Empty<T>(), expectStateExists);
		}

		/// <summary>
		/// A missing state is logged only when expectStateExists is true; either way the default is
		/// returned. A null fnMap also gives the default, without logging.
		/// </summary>
		protected T _PerformMapOnConsultationState<T>(SessionKey sessionKey, Func<IReadConsultationState, T> fnMap, T defaultItem, bool expectStateExists = true)
		{
			IReadConsultationState state = _workflowStateHelper.GetConsultationState(sessionKey);

			if (expectStateExists && state is null)
			{
				Log.Error("Null Session State - expected exists");
			}

			return state is null || fnMap is null
				? defaultItem
				: fnMap(state);
		}

		/// <summary>
		/// With no explicit default, a missing state gives default(T): null for reference types and
		/// 0 or false for value types. It still logs as though the state were expected.
		/// </summary>
		protected T _PerformMapOnConsultationState<T>(SessionKey sessionKey, Func<IReadConsultationState, T> fnMap)
		{
			return _PerformMapOnConsultationState(sessionKey, fnMap, default(T));
		}

		/// <summary>
		/// The command is run through the stack's Execute, wrapped as the given action type. The
		/// result is false when the stack or the consultation state is null.
		/// </summary>
		protected bool _PerformOnConsultationState(SessionKey sessionKey, ConsultationStateCommandType actionType, Func<IConsultationState, bool> fnCommand)
		{
			return _PerformOnStateInner
			(
				sessionKey,
				w => _PerformIfNotNull(w.ConsultationState, fnCommand),
				(stk, cmd) => stk.Execute(CommandAction.Wrap(actionType), cmd)
			);
		}

		/// <summary>
		/// Same as the overload above, but identity and tryMergeCommands are also passed to the
		/// stack's Execute.
		/// </summary>
		protected bool _PerformOnConsultationState<T>(SessionKey sessionKey, ConsultationStateCommandType actionType, Func<IConsultationState, bool> fnCommand, bool tryMergeCommands, T identity) where T : IEquatable<T>
		{
			return _PerformOnStateInner
			(
				sessionKey,
				w => _PerformIfNotNull(w.ConsultationState, fnCommand),
				// No map exists for consultationState
				(stk, cmd) => stk.Execute(CommandAction.Wrap(actionType), identity, cmd, tryMergeCommands)
			);
		}

		/// <summary>
		/// Returns false without calling fnCommand when the state is null.
		/// </summary>
		private static bool _PerformIfNotNull<T>(T state, Func<T, bool> fnCommand)
		{
			return state is not null && fnCommand(state);
		}

		/// <summary>
		/// fnExecute receives the stack and a command that works on the model's WorkflowState. It
		/// decides how the command is recorded and run.
		/// </summary>
		private bool _PerformOnStateInner(SessionKey sessionKey, Func<IWorkflowState, bool> fnCommand, Func<IWorkflowCommandStack, Func<IWorkflowModel, bool>, bool> fnExecute)
		{
			if (fnCommand is null)
			{
				return false;
			}

			IWorkflowCommandStack stack = _workflowStateHelper.GetCommandStack(sessionKey);

			if (stack is null)
			{
				Log.Error("Null Command Stack");
				return false;
			}

			// The model given to the command by the stack is turned into its WorkflowState here,
			// so fnCommand never sees the model itself.
			return fnExecute(stack, mod => fnCommand(mod.WorkflowState));
		}
	}
}
