using System.Xml.Serialization;

namespace valviRel.Shared.Xml
{
    /// <summary>
    /// The ALTATEC patient search answer (GetMatchedPatient): the matching patients and the people
    /// they refer to.
    /// </summary>
    [XmlRoot("PatientMatches")]
    public class PatientMatches
    {
        [XmlArrayItem("Patient")]
        public PatientMatchesPatient[] PatientList { get; set; }
        [XmlArrayItem("Person")]
        public PersonType[] PeopleList { get; set; }
    }

    public class PatientMatchesPatient
    {
        public string DBID { get; set; }
        public string NhsNumber { get; set; }
        public string Title { get; set; }
        public string FirstNames { get; set; }
        public string FamilyName { get; set; }
        public string CallingName { get; set; }
        /// <summary>dd/MM/yyyy</summary>
        public string DateOfBirth { get; set; }
        /// <summary>"Male", "Female" or empty.</summary>
        public string Sex { get; set; }
        public string CurrentStatus { get; set; }
    }
}
