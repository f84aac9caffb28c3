/*
 * Settings and status of patient triage for one caller. It groups the page messages and SMS text,
 * the disable-until date and disabled message, and nested self-referral, prescription,
 * working-hours, availability, flow and emergency outage settings. All properties are plain
 * get/set.
 */
using valviRel.Portal.PublicDto;
using System;
using System.Text.Json.Serialization;

namespace valviRel.Shared.DTO
{
    public class PatientTriageStatus
    {
        public bool IsAdmin { get; set; }
        public bool Enabled { get; set; }
        public string Url { get; set; }
        public int ResponseTimeWorkingDays { get; set; }
        public string WelcomePageMessage { get; set; }
        public string SubmissionPageMessage { get; set; }
        public string SubmissionPageSms { get; set; }
        public string OutOfHoursPageMessage { get; set; }
        public DateTime? DisableUntilDate { get; set; }
        public bool? AllowAdminRequests { get; set; }
        public string DisabledMessageHeading { get; set; }
        public string DisabledMessageBody { get; set; }
        public PatientTriagePatientSelfReferralSettings PatientSelfReferralSettings { get; set; }
        public PrescriptionSettings PrescriptionSettings { get; set; }
        public valviRel.Portal.PublicDto.WorkingHoursSettingsResponse WorkingHoursSettings { get; set; }
        public valviRel.Portal.PublicDto.AvailabilitySettingsResponse AvailabilitySettings { get; set; }
        public string Region { get; set; }
        /// <summary>
        /// System.Text.Json's JsonStringEnumConverter writes and reads RegionClassification as the
        /// enum member's name rather than its number.
        /// </summary>
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public RegionClassification RegionClassification { get; set; }
        public FlowCollection Flows { get; set; }
        public EmergencyOutageModeSettingsResponse EmergencyOutageModeSettings { get; set; }
    }
}
