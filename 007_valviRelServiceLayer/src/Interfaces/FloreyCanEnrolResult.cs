/*
 * Carries the outcome of an enrolment eligibility check, optionally with enrolment schedules and a
 * duration. It sits alongside shared constants for a default availability period and fixed patient
 * thread and user group names.
 */
using System;
using System.Collections.Immutable;
using Valvirel.PatientMessaging.PublicDto;

namespace valviRel.ServiceLayer.Interfaces
{
    public class FloreyCanEnrolResult
    {
        // can enrol
        public FloreyCanEnrolResult(CanEnrolResult canEnrol)
        {
            CanEnrol = canEnrol;
        }

        // can enrol with schedule
        public FloreyCanEnrolResult(CanEnrolResult canEnrol, ImmutableArray<EnrolmentSchedule>? enrolmentSchedules, TimeSpan? enrolmentDuration)
        {
            // Schedules and duration may each be null; the single-argument constructor leaves both
            // null.
            CanEnrol = canEnrol;
            EnrolmentSchedules = enrolmentSchedules;
            EnrolmentDuration = enrolmentDuration;
        }

        public CanEnrolResult CanEnrol { get; }
        /// <summary>
        /// Being nullable lets callers tell schedules not supplied (null) apart from an empty
        /// array.
        /// </summary>
        public ImmutableArray<EnrolmentSchedule>? EnrolmentSchedules { get; }
        public TimeSpan? EnrolmentDuration { get; }
    }

    public static class AppointmentAvailabilityPeriod
    {
        /// <summary>
        /// 84 days is exactly 12 weeks.
        /// </summary>
        public static readonly TimeSpan Default = TimeSpan.FromDays(84);
    }

    public class PatientThreadNames
    {
        public const string ValvirelBot = "valviRel Bot";
        public const string Valvirel = "valviRel";
        public const string PatientRequest = "Patient Request";
    };

    public class PatientThreadUserGroupNames
    {
        public const string FailedDeliveryReceipts = "Failed Delivery Receipts";
        public const string PatientSingleResponse = "Patient Responses";
        public const string ToAssign = "To Assign";
    };
}
