/*
 * Models appointment slots as immutable data in two forms that share a base. A bookable slot has
 * an optional duration and optional clinician lists, and a booked slot carries the patient and its
 * clinicians. AppointmentSlotsResult wraps a list of either kind with the principal system type
 * that supplied it and an optional array of failed session ids.
 */
using System;
using System.Collections.Immutable;

namespace valviRel.Domain
{
    /// <summary>
    /// Fields shared by bookable and booked appointment slots; AltatecSessionId may be null.
    /// </summary>
    public abstract class AppointmentSlotBase
    {
        /// <summary>
        /// Protected, so only the two slot subclasses can build the shared fields.
        /// </summary>
        protected AppointmentSlotBase(string appointmentId, int? altatecSessionId, DateTime time, string slotType, string siteName)
        {
            AppointmentId = appointmentId;
            Time = time;
            SlotType = slotType;
            SiteName = siteName;
            AltatecSessionId = altatecSessionId;
        }
        
        public string AppointmentId { get; }
        public int? AltatecSessionId { get; }
        public DateTime Time { get; }
        public string SlotType { get; }
        public string SiteName { get; }
    }

    public class BookableAppointmentSlot : AppointmentSlotBase
    {
        /// <summary>
        /// Duration and both clinician lists are nullable, so null means the value was not
        /// supplied, which is distinct from an empty array. The plain-name and structured lists are
        /// stored as given and are not checked against each other.
        /// </summary>
        public BookableAppointmentSlot(
            string appointmentId, 
            int? altatecSessionId, 
            DateTime time, 
            string slotType, 
            string siteName, 
            TimeSpan? duration,
            ImmutableArray<string>? clinicians,
            ImmutableArray<Clinician>? structuredClinicians) : base(appointmentId, altatecSessionId, time, slotType, siteName)
        {
            Duration = duration;
            Clinicians = clinicians;
            StructuredClinicians = structuredClinicians;
        }

        public TimeSpan? Duration { get; }
        public ImmutableArray<string>? Clinicians { get; }
        public ImmutableArray<Clinician>? StructuredClinicians { get; }
    }

    public class Clinician
    {
        public Clinician(string userId, string displayName)
        {
            UserId = userId;
            DisplayName = displayName;
        }

        public string UserId { get; }
        public string DisplayName { get; }
    }

    public class BookedAppointmentSlot : AppointmentSlotBase
    {
        /// <summary>
        /// Unlike the bookable slot, the clinician list here is not optional and holds only
        /// structured Clinician entries.
        /// </summary>
        public BookedAppointmentSlot(
            string appointmentId, 
            int? altatecSessionId, 
            DateTime time, 
            string slotType, 
            string siteName, 
            valviRel.Shared.MedicalRecord.IPatientDemographicsBasic patient,
            ImmutableArray<Clinician> clinicians) : base(appointmentId, altatecSessionId, time, slotType, siteName)
        {
            Patient = patient;
            Clinicians = clinicians;
        }

        public valviRel.Shared.MedicalRecord.IPatientDemographicsBasic Patient { get; }
        public ImmutableArray<Clinician> Clinicians { get; }
    }

    /// <summary>
    /// The constraint lets one result type serve both bookable and booked lists. FailedSessionIds
    /// is null when the argument is omitted, so readers must check HasValue before reading it.
    /// </summary>
    public class AppointmentSlotsResult<T> where T : AppointmentSlotBase
    {
        public AppointmentSlotsResult(ImmutableList<T> appointments, PrincipalSystemType systemType, ImmutableArray<int>? failedSessionIds = null)
        {
            Appointments = appointments;
            SystemType = systemType;
            FailedSessionIds = failedSessionIds;
        }

        public ImmutableList<T> Appointments { get; }
        public PrincipalSystemType SystemType { get; }
        public ImmutableArray<int>? FailedSessionIds { get; }
    }
}
