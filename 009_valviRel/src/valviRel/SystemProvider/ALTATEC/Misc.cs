/*
 * Immutable data holders for ALTATEC patient-id selection, appointment configuration, slots and
 * bookings. Each constructor copies its arguments into get-only properties without checking them,
 * so null lists or identities pass straight through. AltatecIdSelection alone hides its
 * constructor behind factories.
 */
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.Shared.Constants;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Serilog;
using System;
using System.Collections.Immutable;
using System.Reflection.Emit;
using valviRel.Shared.Classes;

namespace valviRel.SystemProvider.ALTATEC
{
	/// <summary>
	/// Holds either a selected AltatecId or the reason none was selected; the factories keep exactly
	/// one of the two set.
	/// </summary>
	public class AltatecIdSelection
	{
		/// <summary>
		/// Private so that instances come only from the two factories, which keep exactly one of
		/// the two values set.
		/// </summary>
		private AltatecIdSelection(AltatecId altatecId, NoneSelectedReason? noneSelectedReason)
		{
			AltatecId = altatecId;
			NoneSelectedReason = noneSelectedReason;
		}
		public AltatecId AltatecId { get; }
		public NoneSelectedReason? NoneSelectedReason { get; }

		public static AltatecIdSelection CreateSelected(AltatecId altatecId) => new AltatecIdSelection(altatecId, null);
		/// <summary>
		/// AltatecId is null on this path, so callers should read NoneSelectedReason before AltatecId.
		/// </summary>
		public static AltatecIdSelection CreateNoneSelected(NoneSelectedReason reason) => new AltatecIdSelection(null, reason);
	}

	public class ALTATECAppointmentConfiguration
	{
		public ALTATECAppointmentConfiguration(DateTime start, DateTime end, ImmutableList<SlotType> slotTypes)
		{
			Start = start;
			End = end;
			// slotTypes is stored as given, so null is possible.
			SlotTypes = slotTypes;
		}

		public DateTime Start { get; }
		public DateTime End { get; }
		public ImmutableList<SlotType> SlotTypes { get; }
	}

	public class ALTATECSlot
	{
		public ALTATECSlot(int id,
			string slotTypeId,
			string slotTypeDescription,
			DateTime start,
			TimeSpan duration,
			bool isBooked,
			string reason,
			string notes,
			SlotStatus status,
			IPatientIdentityData patientIdentity)
		{
			Id = id;
			SlotTypeId = slotTypeId;
			SlotTypeDescription = slotTypeDescription;
			Start = start;
			Duration = duration;
			IsBooked = isBooked;
			Reason = reason;
			Notes = notes;
			Status = status;
			PatientIdentity = patientIdentity;
		}

		public int Id { get; }
		public string SlotTypeId { get; }
		public string SlotTypeDescription { get; }
		public DateTime Start { get; }
		public TimeSpan Duration { get; }
		public bool IsBooked { get; }
		public string Reason { get; }
		public string Notes { get; }
		public SlotStatus Status { get; }
		/// <summary>
		/// May be null, for example for an unbooked slot; the constructor does not check it.
		/// </summary>
		public IPatientIdentityData PatientIdentity { get; }
	}

	public class ALTATECBookedAppointment
	{
		public ALTATECBookedAppointment(IPatientDemographics patient,
			AppointmentStatus status,
			string id,
			long altatecSessionId,
			DateTime bookedTime)
		{
			// The constructor parameter id becomes AppointmentId, altatecSessionId becomes
			// SessionId, and bookedTime becomes Time.
			AppointmentId = id;
			SessionId = altatecSessionId;
			Patient = patient;
			AppointmentStatus = status;
			Time = bookedTime;
		}
		public string AppointmentId { get; }
		/// <summary>
		/// This session id is a long, while ALTATECAppointmentSlot.SessionId is an int, so moving
		/// values between the two needs a conversion.
		/// </summary>
		public long SessionId { get; }
		public IPatientDemographics Patient { get; }
		public AppointmentStatus AppointmentStatus { get; }
		public DateTime Time { get; }
	}

	public class ALTATECAppointmentSlot
	{
		public ALTATECAppointmentSlot(AltatecId patientId,
			int slotId,
			SlotStatus status,
			DateTime start,
			TimeSpan duration,
			int siteId,
			string reason,
			int sessionId,
			string sessionName,
			string notes,
			ImmutableList<AppointmentHolder> holders)
		{
			PatientId = patientId;
			SlotId = slotId;
			Status = status;
			Start = start;
			Duration = duration;
			SiteId = siteId;
			Reason = reason;
			SessionId = sessionId;
			SessionName = sessionName;
			Notes = notes;
			Holders = holders;
		}

		/// <summary>
		/// The patient is identified by an AltatecId here, whereas ALTATECSlot holds an
		/// IPatientIdentityData.
		/// </summary>
		public AltatecId PatientId { get; }
		public int SlotId { get; }
		public SlotStatus Status { get; }
		public DateTime Start { get; }
		public TimeSpan Duration { get; }
		public int SiteId { get; }
		public string Reason { get; }
		public int SessionId { get; }
		public string SessionName { get; }
		public string Notes { get; }
		public ImmutableList<AppointmentHolder> Holders { get; }
	}

	public class ALTATECBookedSlot
	{
		public ALTATECBookedSlot(bool slotBookedBySamePatient, int slotId)
		{
			// The parameter slotBookedBySamePatient is exposed as DidBookSlot.
			DidBookSlot = slotBookedBySamePatient;
			SlotId = slotId;
		}

		public bool DidBookSlot { get; }
		public int SlotId { get; }
	}
}
