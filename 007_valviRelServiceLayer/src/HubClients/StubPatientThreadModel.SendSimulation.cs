/*
 * Produces simulated traffic for the patient-thread model and changes per-user note state. When
 * generation is enabled, _SubscribeSendSimulation may seed initial threads and starts per-user
 * timers that push randomised machine-status changes. It also reacts to the current organisation
 * and selected patient by pushing demographic-sync, record-view and write-to-record work notices.
 * It returns one disposable that tears all of this down together with baseDispose.
 * _ChangeItemUserState builds a function that, for an item id, adds or replaces the current user's
 * state on that item's message and returns the resulting update.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Async;
using Valvirel.Ticket.PublicDto;
using valviRel.Domain;
using valviRel.GpClinicalSystem.PublicDto;
using valviRel.ServiceLayer.Configuration;
using valviRel.ServiceLayer.Dashboard;
using valviRel.ServiceLayer.Dashboard.TopSideBar;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.Shared.HubPublicDto;
using valviRel.Shared.Patient;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using valviRel.Shared.BreastReadingTicketThread;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.PatientSearch;
using valviRel.Shared.PatientThread;

namespace valviRel.ServiceLayer.HubClients
{
	#region Stub Implementations
	public partial class StubPatientThreadModel: IDisposable
	{
		/// <summary>
		/// Static slot for a factory from string to thread item. Each closed generic type T gets
		/// its own Generator field, which stays null until something assigns it.
		/// </summary>
		private static class ThreadItemsGenerator<T> where T : PatientThreadItem
		{
			public static Func<string, T> Generator;
		}

		#region Patient Ticket

		/// <summary>
		/// Disposes the seven send-related subscription fields in a fixed order. Each field must be
		/// non-null here, or the call throws.
		/// </summary>
		private void _DisposeSendObservables()
		{
			this.obsSms.Dispose();
			this.obsAttachmentsUsage.Dispose();
			this.obsResponsesUsage.Dispose();
			this.obsPatientTriage.Dispose();
			this.obsPatientAppointment.Dispose();
			this.obsMarkEmailAsWritten.Dispose();
			this.obsSoftDelete.Dispose();
		}

		private IDisposable _SubscribeSendSimulation()
		{
			// With all generation off, no subscriptions are made and baseDispose itself is
			// returned, so disposing the result disposes only the base.
			if (!_enableAnyWorkGeneration) {
				return this.baseDispose;
			}

			// Seeds starting threads from patientProvider before any timer starts, and only when
			// thread or email generation is on.
			if (_enableGenerateThreadItems || _enableGenerateEmailItems) {
				this._GenerateInitialThreads(this.patientProvider);
			}

			// A single Random is shared by every per-user status timer below to jitter their
			// delays.
			var rand = new Random();

			var obsSend = _IntervalIfEnabled(_noteTimePeriod)
				.Subscribe(
					tick => {
						return;
					});

			// Creates one status timer per user. Each tick is delayed by a random 0 to 999 ms, so
			// users do not all report at the same instant.
			var statusObs = this._allUsers.ToImmutableArray(
				usr => Observable
					.Delay(
						_IntervalIfEnabled(_statusChangePeriod),
						x => Observable.Timer(TimeSpan.FromMilliseconds(rand.Next(0, 1000))))
					.Subscribe(
						ticks => {
							// Status cycles through values 1 to 4 from the tick count: tick 0
							// gives 1, and tick 5 gives 2 (5 % 4 + 1). Location and extension also
							// come from the tick; for example, tick 1234 gives Room34 and
							// extension 234.
							this._ticksMachineStatusChanged.SafeOnNext(
								new MachineConnectedStatus {
									Status = (MachineConnectedStatus.StatusType)(ticks % 4 + 1),
									OrganisationId = this._organisationId,
									FromUser = usr,
									MachineIdentifier = "ID:" + _GenId,
									ComputerLocation = $"Room{ticks % 100}",
									TelephoneExtension = (ticks % 1000).ToString(),
									ComputerName = "Name:" + _GenId,
								});
						}));
			// Pairs the latest organisation ValviRelId, taken only once it has a value, with the
			// latest successful patient selection that has an identity. Repeats are then filtered
			// by reference before the work notices are sent.
			var workRequestObs = this.identityProvider
				.GetObservableOrganisation(true)
				.Select(x => x.ValviRelId)
				.WhereHasValue()
				.CombineLatest(
					this.clinicalSystemProvider
						.GetObservablePatientSelection(true)
						.Where(x => x.Success && x.Result.PatientIdentity != null),
					(orgId, currentPatient) => new { orgId, patient = currentPatient.Result.PatientIdentity })
				.DistinctUntilChangedReference()
				.Subscribe(
					data => {
						// NOTE: Only notifying for the current patient
						this._ticksDemographicWorkRequest.SafeOnNext(
							new PatientDemographicsSyncWork {
								ValviRelOrgId = data.orgId,
								PatientDemographicsToCheck = ImmutableArray.Create(_CreatePatientId(data.patient)),
							});
						// The record-view and write-to-record notices carry only the organisation
						// id, not the patient.
						this._ticksRecordViewWorkNotify.SafeOnNext(
							new PatientRecordViewWorkAvailable {
								ValviRelOrgId = data.orgId,
							});
						this._ticksWriteToRecordWorkNotify.SafeOnNext(
							new WriteToRecordWorkAvailable {
								ValviRelOrgId = data.orgId,
							});
					});
			// Disposes baseDispose first, then the note timer, every per-user status timer and the
			// work-request subscription.
			return Disposable.Create(
				() => {
					this.baseDispose.Dispose();
					obsSend.Dispose();
					statusObs.ForEach(x => x.Dispose());
					workRequestObs.Dispose();
				});
		}

		/// <summary>
		/// Returns a function of item id that runs _PerformChangeOnItem. For a supported note type,
		/// the function updates the current user's entry in the note message's UserStates, then
		/// converts the note to an update.
		/// </summary>
		private Func<string, PatientThreadItemUpdate> _ChangeItemUserState(
			Func<NoteUserState, NoteUserState> fnUpdateExisting,
			Func<PatientThreadUser, NoteUserState> fnCreate)
		{
			// Replaces the current user's existing state with the result of fnUpdateExisting, or
			// appends the result of fnCreate when no state exists. A null from fnCreate leaves the
			// list as it was. UserStates must hold a value, since reading .Value on a null
			// nullable throws.
			void _UpdateAppendUserState(
				Func<ImmutableArray<NoteUserState>?> fnGet,
				Action<ImmutableArray<NoteUserState>?> fnSet)
			{
				var userStates = fnGet();
				// Matches UserId against the current user's ValviRelId; only the first match is
				// replaced.
				var existing = userStates.Value.FirstOrDefault(x => x.UserId == this._currentUser.ValviRelId);
				if (existing != null) {
					var updated = fnUpdateExisting(existing);
					// ImmutableArray.Replace returns a new array, so fnSet has to write it back
					// onto the message for the change to stick.
					fnSet(userStates.Value.Replace(existing, updated));
					return;
				}

				var created = fnCreate(this._currentUser);
				if (created != null) {
					fnSet(userStates.Value.Add(created));
				}
			}

			return itemId => this._PerformChangeOnItem(
				itemId,
				(copyThread, details, copyItem) => {
					// The six note types share the same steps: cast the item, update its message's
					// user states, then build an update with the matching users, the matching
					// groups and the ticket summary.
					switch (copyItem.Type) {
						case PatientThreadContentType.Note: {
							var note = (PatientThreadNote)copyItem;
							var msg = note.Message;
							_UpdateAppendUserState(
								() => msg.UserStates,
								x => msg.UserStates = x);
							return note.ToUpdate(
								copyThread.Patient,
								_MatchingUsers(note),
								_MatchingUserGroups(note),
								details.TicketSummary);
						}
						case PatientThreadContentType.SmsLinkNote: {
							var note = (PatientThreadSmsLinkNote)copyItem;
							var msg = note.Message;
							_UpdateAppendUserState(
								() => msg.UserStates,
								x => msg.UserStates = x);
							return note.ToUpdate(
								copyThread.Patient,
								_MatchingUsers(note),
								_MatchingUserGroups(note),
								details.TicketSummary);
						}
						case PatientThreadContentType.PatientEmailLinkNote: {
							var note = (PatientThreadEmailLinkNote)copyItem;
							var msg = note.Message;
							_UpdateAppendUserState(
								() => msg.UserStates,
								x => msg.UserStates = x);
							return note.ToUpdate(
								copyThread.Patient,
								_MatchingUsers(note),
								_MatchingUserGroups(note),
								details.TicketSummary);
						}
						case PatientThreadContentType.FloreyResponseNote: {
							var note = (PatientThreadFloreyResponseNote)copyItem;
							var msg = note.Message;
							_UpdateAppendUserState(
								() => msg.UserStates,
								x => msg.UserStates = x);
							return note.ToUpdate(
								copyThread.Patient,
								_MatchingUsers(note),
								_MatchingUserGroups(note),
								details.TicketSummary);
						}
						case PatientThreadContentType.PatientThreadTriageRequestNote: {
							var note = (PatientThreadTriageRequestNote)copyItem;
							var msg = note.Message;
							_UpdateAppendUserState(
								() => msg.UserStates,
								x => msg.UserStates = x);
							return note.ToUpdate(
								copyThread.Patient,
								_MatchingUsers(note),
								_MatchingUserGroups(note),
								details.TicketSummary);
						}
						case PatientThreadContentType.PatientThreadPatientAppointmentRequestNote: {
							var note = (PatientThreadPatientAppointmentRequestNote)copyItem;
							var msg = note.Message;
							_UpdateAppendUserState(
								() => msg.UserStates,
								x => msg.UserStates = x);
							return note.ToUpdate(
								copyThread.Patient,
								_MatchingUsers(note),
								_MatchingUserGroups(note),
								details.TicketSummary);
						}
						default:
							// Any other item type throws, so the returned function works only on
							// these six note kinds.
							throw new ArgumentOutOfRangeException();
					}
				});
		}

		#endregion
	}
	#endregion
}
