using System.Xml.Serialization;

namespace valviRel.Shared.Xml
{
    // The documents the ALTATEC partner API returns for organisation, user and appointment calls
    // (read by ApiWrapper). Written from the callers: only the members they read are here.

    public class OrganisationInformation
    {
        [XmlArrayItem("Location")]
        public LocationType[] OrganisationList { get; set; }
        [XmlArrayItem("Location")]
        public TypeOfLocationType[] LocationTypeList { get; set; }
        [XmlArrayItem("Person")]
        public PersonType[] UserList { get; set; }
    }

    public class LocationType
    {
        public string LocationName { get; set; }
        public string NationalCode { get; set; }
        public string Telephone1 { get; set; }
        public IdentType LocationTypeID { get; set; }
        public AddressType Address { get; set; }
    }

    public class AddressType
    {
        public string HouseNameFlat { get; set; }
        public string Street { get; set; }
        public string Town { get; set; }
        public string County { get; set; }
        public string PostCode { get; set; }
    }

    public class UserDetails
    {
        public PersonType Person { get; set; }
    }

    public class BookedPatients
    {
        [XmlArrayItem("Booked")]
        public BookedPatientsBooked[] BookedList { get; set; }
    }

    public class BookedPatientsBooked
    {
        public BookedPatientsBookedAppointment Appointment { get; set; }
        public RegistrationType Patient { get; set; }
    }

    public class BookedPatientsBookedAppointment
    {
        public BookedPatientsBookedAppointmentID ID { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public long SessionId { get; set; }
    }

    public class BookedPatientsBookedAppointmentID
    {
        public string DBID { get; set; }
    }

    public class PatientAppointmentList
    {
        [XmlElement("Appointment")]
        public PatientAppointmentListAppointment[] Appointment { get; set; }
    }

    public class PatientAppointmentListAppointment
    {
        public int SlotID { get; set; }
        public string Date { get; set; }
        public string StartTime { get; set; }
        public string Duration { get; set; }
        public string Status { get; set; }
        public int SiteID { get; set; }
        public string Reason { get; set; }
        public int SessionDBID { get; set; }
        public string SessionName { get; set; }
        public string Notes { get; set; }
        [XmlArrayItem("Holder")]
        public HolderStruct[] HolderList { get; set; }
    }

    /// <summary>
    /// A clinician holding a session or slot.
    /// </summary>
    public class HolderStruct
    {
        public int DBID { get; set; }
        public int RefID { get; set; }
        public string Title { get; set; }
        public string FirstNames { get; set; }
        public string LastName { get; set; }
        public string Surname { get; set; }
    }

    public class AppointmentConfiguration
    {
        [XmlArrayItem("SlotType")]
        public AppointmentConfigurationSlotType[] SlotTypeList { get; set; }
    }

    public class AppointmentConfigurationSlotType
    {
        public string ID { get; set; }
        public string Display { get; set; }
        public string Description { get; set; }
        public string Bookable { get; set; }
    }

    public class AppointmentSessionList
    {
        [XmlElement("AppointmentSession")]
        public AppointmentSessionListAppointmentSession[] AppointmentSession { get; set; }
    }

    public class AppointmentSessionListAppointmentSession
    {
        public int DBID { get; set; }
        public string Name { get; set; }
        public string Date { get; set; }
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public AppointmentSessionListAppointmentSessionSite Site { get; set; }
        [XmlArrayItem("Holder")]
        public HolderStruct[] HolderList { get; set; }
        [XmlArrayItem("SlotType")]
        public SlotsStruct[] SlotTypeList { get; set; }
    }

    public class AppointmentSessionListAppointmentSessionSite
    {
        public int DBID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The slot counts of one slot type in a session.
    /// </summary>
    public class SlotsStruct
    {
        public string TypeID { get; set; }
        public string Description { get; set; }
        public int Total { get; set; }
        public int Blocked { get; set; }
        public int Embargoed { get; set; }
        public int Booked { get; set; }
    }

    public class SlotList
    {
        [XmlElement("Slot")]
        public SlotListSlot[] Slot { get; set; }
    }

    public class SlotListSlot
    {
        public int DBID { get; set; }
        public string StartTime { get; set; }
        public int SlotLength { get; set; }
        public string Status { get; set; }
        public string Reason { get; set; }
        public string Notes { get; set; }
        public SlotListSlotType Type { get; set; }
        public SlotListSlotPatientList PatientList { get; set; }
    }

    public class SlotListSlotType
    {
        public string TypeID { get; set; }
        public string Description { get; set; }
    }

    public class SlotListSlotPatientList
    {
        public SlotListSlotPatientListPatient Patient { get; set; }
    }

    public class SlotListSlotPatientListPatient
    {
        public int DBID { get; set; }
        public string Title { get; set; }
        public string FirstNames { get; set; }
        public string Surname { get; set; }
    }

    public class BookedAppointment
    {
        public BookedAppointmentAppointmentInformation AppointmentInformation { get; set; }
    }

    public class BookedAppointmentAppointmentInformation
    {
        public int SlotId { get; set; }
    }
}
