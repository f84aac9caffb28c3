/*
 * Answers client hub calls by method name using a StubPatientThreadModel instead of a server.
 * Invocations that return a result are matched against IPatientThreadMethodsConnected member
 * names, and single-argument handler registrations against IPracticeHubDesktopClient member names.
 * Matching calls go to the model, with values converted through _Cast. Other names throw
 * NotImplementedException, as do the one-argument invoke without a result and every two-argument
 * registration. Start, stop, dispose and the 30-minute close callbacks come from the base class.
 */
using valviRel.Appointment.PublicDto;
using Valvirel.Desktop.PublicDto;
using valviRel.Desktop.Shared.Interfaces;
using valviRel.GpClinicalSystem.PublicDto;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Helpers;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ExternalEmail;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;

namespace valviRel.ServiceLayer.HubClients
{
    /// <summary>.
    /// This class executes client calls to the server
    /// Recommend to ctrl+click on types inside below methods to view the C# SignalR code. Example "Task" vs "IHubConnection"
    /// </summary>
    public class StubPracticeHubConnection: StubHubConnection, IHubConnection
    {
        /// <summary>
        /// The factory passes the same model to every connection it builds, so all of them read and
        /// subscribe through one object.
        /// </summary>
        readonly StubPatientThreadModel _model;

        public StubPracticeHubConnection(ISchedulerProvider schedulerProvider, StubPatientThreadModel model)
            : base(schedulerProvider)
        {
            this._model = model;
        }

        /// <summary>
        /// Accepts any method name called without an argument: it only logs and completes after one
        /// second.
        /// </summary>
        public Task InvokeAsync(string methodName)
        {
            _Trace($"Invoke Async: {methodName}");
            return Task.Delay(TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// The method is not async, so the exception is thrown at the call itself rather than
        /// returned in a faulted Task. The argument is serialized into the log first.
        /// </summary>
        public Task InvokeAsync(string methodName, object arg)
        {
            _Trace($"Invoke Async: {methodName}" +
                   $"\nArg1\n:{JSONHelpers.SerializeSimpleIndent(arg)}");
                
            throw _UnhandledMethod(methodName);
        }

        /// <summary>
        /// Being async, this always returns a Task that faults after one second, so the
        /// NotImplementedException appears when the caller awaits it.
        /// </summary>
        public async Task<T> InvokeAsync<T>(string methodName)
        {
            _Trace($"Invoke Async ({typeof(T).Name}): {methodName}");

            await Task.Delay(TimeSpan.FromSeconds(1));

            throw _UnhandledMethod(methodName);
        }

        public async Task<T> InvokeAsync<T>(string methodName, object arg)
        {
            _Trace($"Invoke Async ({typeof(T).Name}): {methodName}" +
                   $"\nArg1\n:{JSONHelpers.SerializeSimpleIndent(arg)}");

            await Task.Delay(TimeSpan.FromSeconds(0.5));

            // Cases use nameof on interface members, so renaming a member changes the string
            // matched here. T must fit the value the case produces. SendTyping yields a boxed
            // true, so InvokeAsync<bool> or InvokeAsync<object> succeeds while InvokeAsync<string>
            // throws InvalidCastException.
            switch (methodName)
            {
                case nameof(IPatientThreadMethodsConnected.OnConnectedInfo):
                    // The argument is cast to ConnectedInfo before the model sees it. An argument
                    // of another type throws InvalidCastException inside the returned Task.
                    return _Cast<T>(this._model.OnConnectedInfo((ConnectedInfo)arg));
                case nameof(IPatientThreadMethodsConnected.ConnectedStatus):
                    return _Cast<T>(this._model.ConnectedStatus((ConnectedStatus) arg));
                case nameof(IPatientThreadMethodsConnected.SendTyping):
                    // The cast result is discarded; it only makes a wrong argument type fail
                    // before true is returned.
                    var _ = (NoteTypingSend) arg;
                    return _Cast<T>(true);
                // The argument is not inspected for this call.
                case nameof(IPatientThreadMethodsConnected.SendThreadActive):
                    return _Cast<T>(true);
                default:
                    throw _UnhandledMethod(methodName);
            }
        }

        public IDisposable On(string methodName, Action handler)
        {
            _Trace($"On: {methodName}");
            // Only RequestClientDisconnect can be registered without arguments. The model's
            // OnDisconnected receives the handler, and its return value is what the caller later
            // disposes.
            if (methodName == nameof(IPracticeHubDesktopClient.RequestClientDisconnect))
            {
                //  How this works:-
                //  1. server publishes an event to a group and either
                // a) disconnect exists connections.
                // b) or invoked clients trigger disconnect
                // 2. clients call connection.Closed
                // The below is only needed for testing to trigger, automatic reconnect (server not involved)

                return this._model.OnDisconnected(handler);
            }
            throw _UnhandledMethod(methodName);
        }
        public IDisposable On<T>(string methodName, Action<T> handler)
        {
            _Trace($"On ({typeof(T).Name}): {methodName}");

            switch (methodName)
            {
                // These names are accepted but never raised. The handler is dropped, and
                // Disposable.Empty makes disposal do nothing.
                case nameof(IPracticeHubDesktopClient.OrganisationEntityChanged):
                    return Disposable.Empty;
                case nameof(IPracticeHubDesktopClient.OnLatestHubConnect):
                case nameof(IPracticeHubDesktopClient.OnLatestHubConnectSettings):
                case nameof(IPracticeHubDesktopClient.OnLatestHubConnectContentVersion):
                case nameof(IPracticeHubDesktopClient.OnLatestHubConnectUsers):
                case nameof(IPracticeHubDesktopClient.OnLatestHubConnectInbox):
                    return Disposable.Empty;
                // Each remaining case registers a wrapper with the model. The model's value is
                // cast to T only when the model raises it, so a mismatched T throws then, not at
                // registration.
                case nameof(IPracticeHubDesktopClient.PatientDemographicWorkRequested):
                    {
                        return this._model.PatientDemographicWorkRequested(x => handler(_Cast<T>(x)));
                    }
                case nameof(IPracticeHubDesktopClient.NotifyRecordAccessWorkAvailable):
                    {
                        return this._model.NotifyRecordAccessWorkAvailable(x => handler(_Cast<T>(x)));
                    }
                case nameof(IPracticeHubDesktopClient.NotifyWriteToRecordWorkAvailable):
                    {
                        return this._model.NotifyWriteToRecordWorkAvailable(x => handler(_Cast<T>(x)));
                    }
                case nameof(IPracticeHubDesktopClient.NotifyFetchDemographicsWorkAvailable):
                    {
                        return this._model.NotifyFetchDemographicsWorkAvailable(x => handler(_Cast<T>(x)));
                    }
                case nameof(IPracticeHubDesktopClient.NotifyAppointmentBookWorkAvailable):
                    return this._model.NotifyAppointmentBookWorkAvailable(x => handler(_Cast<T>(x)));
                case nameof(IPracticeHubDesktopClient.NotifyAppointmentCancelWorkAvailable):
                    return this._model.NotifyAppointmentCancelWorkAvailable(x => handler(_Cast<T>(x)));
                case nameof(IPracticeHubDesktopClient.NotifyBookableAppointmentBookWorkAvailable):
                    return this._model.NotifyBookableAppointmentBookWorkAvailable(x => handler(_Cast<T>(x)));
                case nameof(IPracticeHubDesktopClient.NotifyAppointmentPatientBookingWorkAvailable):
                    return this._model.NotifyAppointmentPatientBookingWorkAvailable(x => handler(_Cast<T>(x)));
                case nameof(IPracticeHubDesktopClient.OnMachineChangeStatus):
                    return this._model.OnMachineChangeStatus(x => handler(_Cast<T>(x)));
                case nameof(IPracticeHubDesktopClient.OnPatientThreadItemChanged):
                    {
                        return this._model.OnPatientThreadItemChanged(x => handler(_Cast<T>(x)));
                    }
                case nameof(IPracticeHubDesktopClient.OnPatientThreadNoteTyping):
                {
                    return this._model.OnPatientThreadNoteTyping(x => handler(_Cast<T>(x)));
                }
                case nameof(IPracticeHubDesktopClient.OnThreadActive):
                {
                return this._model.OnThreadActive(x => handler(_Cast<T>(x)));
                }
                case nameof(IPracticeHubDesktopClient.OnUserGroupChanged):
                    return this._model.OnUserGroupChanged(x => handler(_Cast<T>(x)));
                case nameof(IPracticeHubDesktopClient.OnEmailItemChanged):
                    // The client name OnEmailItemChanged is served by the model's
                    // OnEmailConversationChanged.
                    return this._model.OnEmailConversationChanged(x => handler(_Cast<T>(x)));
                case nameof(IPracticeHubDesktopClient.NotifyFeatureUsageRemainingCount):
                    return this._model.NotifyFeatureUsageRemainingCount(x => handler(_Cast<T>(x)));
                default:
                    throw _UnhandledMethod(methodName);
            }
        }
        /// <summary>
        /// Every two-argument registration throws after logging, so BindOnInterface&lt;T1,T2&gt;
        /// cannot be used with this connection.
        /// </summary>
        public IDisposable On<T1, T2>(string methodName, Action<T1, T2> handler)
        {
            _Trace($"On ({typeof(T1).Name}, {typeof(T2).Name}): {methodName}");
            throw _UnhandledMethod(methodName);
        }
    }
}
