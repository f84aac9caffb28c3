/*
 * Supplies triage defaults and fixed display text: a 2-working-day response default, a
 * landing-page title, field labels, question shorthands, yes/no answers and two feedback form
 * addresses. Labels sit in nested static classes, so one member name can appear twice with
 * different text. For example, Details.PhoneNumber is "Phone number" while Proxy.PhoneNumber is
 * "Proxy contact number".
 */
namespace valviRel.Shared.Constants;

public static class PatientTriageConstants
{
    public const int DefaultResponseTimeWorkingDays = 2;
    public const string DefaultLandingPageTitle = "What would you like help with?";
    public const bool DefaultPrescriptionOverride = false;

    public const string RepeatPrescription = "Repeat prescription";
    public const string PatientAttachments = "Patient attachments";

    /// <summary>
    /// Several labels come in a bare form and a patient-prefixed form. Examples are Gender "Gender"
    /// against PatientGender "Patient gender", and DateOfBirthShort "DOB" against DateOfBirthLong
    /// "Patient DOB".
    /// </summary>
    public static class Details
    {
        public const string PhoneNumber = "Phone number";
        public const string PreferredPhoneNumber = "Patient preferred contact number";
        public const string DateOfBirthShort = "DOB";
        public const string DateOfBirthLong = "Patient DOB";
        public const string NhsNumber = "NHS number";
        public const string ChiNumber = "CHI number";
        public const string PatientName = "Patient name";
        public const string Name = "Name";
        public const string PatientGender = "Patient gender";
        public const string Gender = "Gender";
        public const string PatientPostcode = "Patient postcode";
        public const string Postcode = "Postcode";
        public const string RegisteredAt = "Registered at";
    }

    /// <summary>
    /// Every proxy label begins with "Proxy", so none equals its Details counterpart; for example,
    /// Proxy.Name is "Proxy name" while Details.Name is "Name".
    /// </summary>
    public static class Proxy
    {
        public const string Name = "Proxy name";
        public const string Relationship = "Proxy relationship to patient";
        public const string PhoneNumber = "Proxy contact number";
    }

    /// <summary>
    /// These are bare prefix words with no trailing space or punctuation, so any separator comes
    /// from the caller.
    /// </summary>
    public static class Prefix
    {
        public const string AdminPrefix = "Admin";
        public const string MedicalPrefix = "Medical";
        public const string SelfReferralPrefix = "Self Referral";
    }

    /// <summary>
    /// These are short labels standing in for full questions. Some come in pairs worded for
    /// different people, such as YourReferralLocation "Where you were referred" and
    /// TheirReferralLocation "Where they were referred to".
    /// </summary>
    public static class ShorthandQuestions
    {
        public const string FurtherInformation = "Further information";
        public const string PreviousNote = "Previously had a note about this";
        public const string ReasonForFitNote = "Reason for fit note";
        public const string IllnessStartDateReturnToWork = "When illness started, when they think they can get back to work";
        public const string EmployerHelp = "Anything employer can do to help";
        public const string NoteStartDateReturnToWork = "When the note should start, when they think they can get back to work";
        public const string ReferralReason = "What referral was for";
        public const string ApproxReferralDate = "When referral was made (approx)";
        public const string HowWeCanHelpReferral = "How we can help with referral";
        public const string YourReferralLocation = "Where you were referred";
        public const string TheirReferralLocation = "Where they were referred to";
        public const string MedicationName = "Name of medication(s)";
        public const string TestType = "Type of test";
        public const string ApproxTestDate = "When test was (approx)";
        public const string TestLocation = "Where test was done";
        public const string HowWeCanHelp = "How we can help";
        public const string MedicalProblem = "Medical problem";
        public const string DurationOfSymptoms = "Duration of symptoms and whether improving";
        public const string IdeasAndConcerns = "Ideas and concerns";
        public const string Expectations = "Expectations";
        public const string IdealResponseTime = "Ideal response time";
        public const string WhenUnavailableForContact = "Times when cannot be contacted";
        public const string Other = "Other";
        public const string FitNote = "Fit note";
        public const string ReferralStatus = "Referral update/status";
    }

    /// <summary>
    /// The answers are capitalised literals, and ordinal comparisons against them are
    /// case-sensitive.
    /// </summary>
    public static class Answers
    {
        public const string Yes = "Yes";
        public const string No = "No";
    }

    /// <summary>
    /// Both feedback addresses end in an open query parameter with "=" and no value. A caller
    /// completes each by appending a value, which needs percent-encoding to keep the query valid.
    /// </summary>
    public const string TriageFeedbackFormUrl = "https://docs.google.com/forms/d/e/1FAIpQLSch7CE7vEY9Bjx6MvLpAgZWZLKCjjivWnXghWPvTcAKOE5hTw/viewform?embedded=true&entry.511468983=";
    public const string PifuFeedbackFormUrl = "https://docs.google.com/forms/d/1q-Bdy6GVQdpgtES9pw4BVUlDxAcrlwgIsdqwGvceM14/viewform?embedded=true&entry.1640392713=";
}
