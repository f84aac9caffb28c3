/*
 * Immutable set of ten polling and review intervals exposed through IAltatecPollSettings. The
 * constructor is private, so instances come only from CreateDefault, with fixed second-based
 * values, or from the shared Empty instance, where every interval is zero. Nothing changes after
 * construction, so one instance can be handed to any number of consumers.
 */
using System;
using valviRel.SystemProvider;


namespace valviRel.Host
{
    public class AltatecPollSettings : IAltatecPollSettings
    {
        /// <summary>
        /// Arguments are positional and all TimeSpan, so their order must follow the constructor
        /// exactly: patient 3s, process 10s, slot session 60s, slot 3s, sent-in 5s, patient
        /// sequence 0.2s, then the four review intervals at 5s each. Swapping two would still
        /// compile and silently exchange those intervals.
        /// </summary>
        public static IAltatecPollSettings CreateDefault() =>
            new AltatecPollSettings(
                TimeSpan.FromSeconds(3),
                TimeSpan.FromSeconds(10),
                TimeSpan.FromSeconds(60),
                TimeSpan.FromSeconds(3),
                TimeSpan.FromSeconds(5),
                TimeSpan.FromSeconds(0.2),
                TimeSpan.FromSeconds(5),
                TimeSpan.FromSeconds(5),
                TimeSpan.FromSeconds(5),
                TimeSpan.FromSeconds(5)
            );


        private AltatecPollSettings(
            TimeSpan patientPollInterval,
            TimeSpan processPollInterval,
            TimeSpan slotSessionPoll,
            TimeSpan slotPoll,
            TimeSpan sentInPoll,
            TimeSpan patientReviewPatientSequence,
            TimeSpan patientReviewDemographics,
            TimeSpan patientReviewMedicalRecord,
            TimeSpan patientReviewChangedDemographics,
            TimeSpan patientReviewChangedMedicalRecord
        )
        {
            // Each parameter is copied into its matching get-only property, which is the only
            // place these values are set.
            PatientPollInterval = patientPollInterval;
            ProcessPollInterval = processPollInterval;
            SlotSessionPoll = slotSessionPoll;
            SlotPoll = slotPoll;
            SentInPoll = sentInPoll;
            PatientReviewPatientSequence = patientReviewPatientSequence;
            PatientReviewDemographics = patientReviewDemographics;
            PatientReviewMedicalRecord = patientReviewMedicalRecord;
            PatientReviewChangedDemographics = patientReviewChangedDemographics;
            PatientReviewChangedMedicalRecord = patientReviewChangedMedicalRecord;
        }


        public TimeSpan PatientPollInterval { get; }
        public TimeSpan ProcessPollInterval { get; }
        public TimeSpan SlotSessionPoll { get; }
        public TimeSpan SlotPoll { get; }
        public TimeSpan SentInPoll { get; }
        public TimeSpan PatientReviewPatientSequence { get; }
        public TimeSpan PatientReviewDemographics { get; }
        public TimeSpan PatientReviewMedicalRecord { get; }
        public TimeSpan PatientReviewChangedDemographics { get; }
        public TimeSpan PatientReviewChangedMedicalRecord { get; }


        /// <summary>
        /// Static initializers run in textual order, so this field is assigned before Empty below
        /// is built from it.
        /// </summary>
        private static readonly TimeSpan _tsEmpty = TimeSpan.Zero;
        // ReSharper disable once MemberHidesStaticFromOuterClass
        public static IAltatecPollSettings Empty { get; } = new AltatecPollSettings(_tsEmpty, _tsEmpty, _tsEmpty, _tsEmpty, _tsEmpty, _tsEmpty, _tsEmpty, _tsEmpty, _tsEmpty, _tsEmpty);
    }
}
