using System.Xml.Serialization;

namespace valviRel.Shared.Xml
{
    // The ALTATEC medical record document: read from the system's record and demographics
    // calls, and written to file a consultation. Only the members the callers use are here.

    [XmlRoot("MedicalRecord")]
    public class MedicalRecordType
    {
        public string PatientID { get; set; }
        public RegistrationType Registration { get; set; }
        public RegistrationStatusType RegistrationStatus { get; set; }
        [XmlArrayItem("Person")]
        public PersonType[] PeopleList { get; set; }
        [XmlArrayItem("Location")]
        public TypeOfLocationType[] LocationTypeList { get; set; }
        [XmlArrayItem("Consultation")]
        public ConsultationType[] ConsultationList { get; set; }
        [XmlArrayItem("Attachment")]
        public AttachmentType[] AttachmentList { get; set; }
    }

    public class RegistrationType
    {
        public string RefID { get; set; }
        public string DBID { get; set; }
        public string NhsNumber { get; set; }
        public string FirstNames { get; set; }
        public string FamilyName { get; set; }
        public string CallingName { get; set; }
    }

    public class RegistrationStatusType
    {
        public string CurrentStatus { get; set; }
    }

    /// <summary>
    /// A reference to another item of the record by its RefID.
    /// </summary>
    public class IdentType
    {
        public string RefID { get; set; }
        public string GUID { get; set; }
    }

    public class PersonType
    {
        public string RefID { get; set; }
        public string GUID { get; set; }
        public string DBID { get; set; }
        public string NationalCode { get; set; }
        public string Security1 { get; set; }
        public PersonCategoryType Category { get; set; }
        public string Title { get; set; }
        public string FirstNames { get; set; }
        public string LastName { get; set; }
    }

    /// <summary>
    /// A user's role in the organisation.
    /// </summary>
    public class PersonCategoryType
    {
        public string DBID { get; set; }
        public string Description { get; set; }
    }

    public class TypeOfLocationType
    {
        public string RefID { get; set; }
        public string GUID { get; set; }
        public string Description { get; set; }
    }

    public class AuthorType
    {
        public IdentType User { get; set; }
    }

    public class ConsultationType
    {
        public string GUID { get; set; }
        public string AssignedDate { get; set; }
        public sbyte DatePart { get; set; }
        [XmlIgnore]
        public bool DatePartSpecified { get; set; }
        public IdentType UserID { get; set; }
        public IdentType LocationTypeID { get; set; }
        public AuthorType OriginalAuthor { get; set; }
        [XmlArrayItem("ConsultationElement")]
        public ElementListTypeConsultationElement[] ElementList { get; set; }
    }

    /// <summary>
    /// One entry of a consultation: a header and either an event or an attachment.
    /// </summary>
    public class ElementListTypeConsultationElement
    {
        public string RefID { get; set; }
        public IntegerCodeType Header { get; set; }
        public sbyte ProblemSection { get; set; }
        [XmlIgnore]
        public bool ProblemSectionSpecified { get; set; }
        public short DisplayOrder { get; set; }
        [XmlIgnore]
        public bool DisplayOrderSpecified { get; set; }
        [XmlElement("Attachment", typeof(AttachmentType))]
        [XmlElement("Event", typeof(EventType))]
        public object Item { get; set; }
    }

    public class IntegerCodeType
    {
        [XmlAttribute]
        public string Term { get; set; }
        [XmlText]
        public string Value { get; set; }
    }

    public class StringCodeType
    {
        [XmlAttribute]
        public StringCodeTypeScheme Scheme { get; set; }
        [XmlIgnore]
        public bool SchemeSpecified { get; set; }
        [XmlAttribute]
        public string Term { get; set; }
        [XmlText]
        public string Value { get; set; }
    }

    public enum StringCodeTypeScheme
    {
        READ2,
        SNOMED
    }

    public class AttachmentType
    {
        public string RefID { get; set; }
        public string GUID { get; set; }
        public string AssignedDate { get; set; }
        public string AssignedTime { get; set; }
        public sbyte DatePart { get; set; }
        [XmlIgnore]
        public bool DatePartSpecified { get; set; }
        public IdentType AuthorID { get; set; }
        public AuthorType OriginalAuthor { get; set; }
        public string DescriptiveText { get; set; }
        public string Title { get; set; }
        public string Address { get; set; }
        public string AttachmentData { get; set; }
    }

    public class EventType
    {
        public string RefID { get; set; }
        public string GUID { get; set; }
        public string AssignedDate { get; set; }
        public string AssignedTime { get; set; }
        public sbyte DatePart { get; set; }
        [XmlIgnore]
        public bool DatePartSpecified { get; set; }
        public IdentType AuthorID { get; set; }
        public AuthorType OriginalAuthor { get; set; }
        [XmlElement("EventType")]
        public EventTypeEventType EventType1 { get; set; }
        [XmlIgnore]
        public bool EventType1Specified { get; set; }
        public StringCodeType Code { get; set; }
        public StringCodeType TermID { get; set; }
        public string DisplayTerm { get; set; }
        public string DescriptiveText { get; set; }
        public NumericValueType NumericValue { get; set; }
        public sbyte Episodicity { get; set; }
        [XmlIgnore]
        public bool EpisodicitySpecified { get; set; }
        public ProblemType Problem { get; set; }
    }

    public enum EventTypeEventType
    {
        Regular,
        Observation
    }

    public class NumericValueType
    {
        public double Value { get; set; }
        [XmlIgnore]
        public bool ValueSpecified { get; set; }
        public string Units { get; set; }
    }

    public class ProblemType
    {
        [XmlElement("ProblemType")]
        public sbyte ProblemType1 { get; set; }
        [XmlIgnore]
        public bool ProblemType1Specified { get; set; }
        public sbyte ProblemStatus { get; set; }
        [XmlIgnore]
        public bool ProblemStatusSpecified { get; set; }
        public sbyte GroupingStatus { get; set; }
        [XmlIgnore]
        public bool GroupingStatusSpecified { get; set; }
        public sbyte Significance { get; set; }
        [XmlIgnore]
        public bool SignificanceSpecified { get; set; }
        public string ExpectedDuration { get; set; }
        public IdentType ParentProblem { get; set; }
        public string EndDate { get; set; }
        public sbyte EndDatePart { get; set; }
        [XmlIgnore]
        public bool EndDatePartSpecified { get; set; }
    }
}
