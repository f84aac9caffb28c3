using System.Xml.Serialization;

namespace valviRel.SystemProvider.INPS.Classes
{
    // The Vision request and filer schema types that the schema classes beside this file and the
    // COM API wrapper use but no file declares; only the members they use. Choice elements keep
    // the schema's form: Items named by ItemsElementName.

    public enum cs_bool
    {
        @false,
        @true,
    }

    public enum validation
    {
        IGNORE_ERRORS,
    }

    /// <summary>The patient a filer message writes to.</summary>
    public class patient
    {
        public int patient_id { get; set; }
    }

    public class vision_filerAgents
    {
    }

    public enum ItemsChoiceType1
    {
        name,
        value,
    }

    public enum ItemsChoiceType2
    {
        type,
    }

    public enum ItemsChoiceType3
    {
        read_code,
        sct_id,
        sct_desc_id,
    }

    /// <summary>A consultation to add: its type and one topic per item written.</summary>
    public class vision_filerAddConsultation
    {
        [XmlElement("type", typeof(string))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items { get; set; }

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType2[] ItemsElementName { get; set; }

        [XmlElement("topic")]
        public data[] topic { get; set; }
    }

    /// <summary>One coded entry: its code (Read or SNOMED) and its attributes.</summary>
    public class data
    {
        [XmlElement("read_code", typeof(string))]
        [XmlElement("sct_id", typeof(string))]
        [XmlElement("sct_desc_id", typeof(string))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items { get; set; }

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType3[] ItemsElementName { get; set; }

        [XmlElement("attribute")]
        public attribute[] attribute { get; set; }
    }

    /// <summary>A named value of an entry (EVENTDATE, TEXT).</summary>
    public class attribute
    {
        [XmlElement("name", typeof(string))]
        [XmlElement("value", typeof(string))]
        [XmlChoiceIdentifier("ItemsElementName")]
        public object[] Items { get; set; }

        [XmlElement("ItemsElementName")]
        [XmlIgnore]
        public ItemsChoiceType1[] ItemsElementName { get; set; }
    }

    public class readClinicalDataRequestCodeList
    {
        public string code_system { get; set; }
        [XmlElement("code")]
        public readClinicalDataRequestCodeListCode[] code { get; set; }
    }

    public class readClinicalDataRequestCodeListCode
    {
        [XmlText]
        public string value { get; set; }
    }

    public class readClinicalDataRequestEventDate
    {
    }

    public class readClinicalDataRequestEntryDate
    {
    }

    public class readClinicalDataRequestAuthors
    {
    }

    /// <summary>A Vision service reply; its serviceContent holds the service's own document.</summary>
    public class visionResponse
    {
    }

    /// <summary>A Vision service's failure reply.</summary>
    public class visionFault
    {
        public visionFaultError error { get; set; }
    }

    public class visionFaultError
    {
        public string text { get; set; }
        public string category { get; set; }
        public string details { get; set; }
    }

    /// <summary>Runs a Vision module (by id) for the patients given.</summary>
    public class runModuleRequest
    {
        public runModuleRequestModule module { get; set; }
        [XmlElement("patient")]
        public runModuleRequestPatient[] patient { get; set; }
    }

    public class runModuleRequestModule
    {
        public int id { get; set; }
        [XmlIgnore]
        public bool idSpecified { get; set; }
    }

    public class runModuleRequestPatient
    {
        public int patientVisionId { get; set; }
        [XmlIgnore]
        public bool patientVisionIdSpecified { get; set; }
    }

    public class patientDemographicsRequest
    {
        public int patientVisionId { get; set; }
        [XmlIgnore]
        public bool patientVisionIdSpecified { get; set; }
    }

    /// <summary>The clinical entries a readClinicalData request found.</summary>
    public class readAllClinicalDataResponse
    {
        [XmlElement("clinical")]
        public readAllClinicalDataResponseClinical[] clinical { get; set; }
    }

    public class readAllClinicalDataResponseClinical
    {
        public string read_code { get; set; }
        public System.DateTime eventdate { get; set; }
        [XmlIgnore]
        public bool eventdateSpecified { get; set; }
    }

    /// <summary>The services the Vision API offers (Session.Login among them).</summary>
    public class GetServicePropertiesResponse
    {
        [XmlElement("service")]
        public GetServicePropertiesResponseService[] service { get; set; }
    }

    public class GetServicePropertiesResponseService
    {
        public string name { get; set; }
    }

    public class loginResponse
    {
        public loginResponseOrganization organization { get; set; }
        public loginResponseUser user { get; set; }
    }

    /// <summary>The state of the Vision modules: the patient each has selected.</summary>
    public class moduleStateResponse
    {
        public moduleStateResponseModules Modules { get; set; }
    }

    public class moduleStateResponseModules
    {
        [XmlElement("Module")]
        public moduleStateResponseModule[] ModuleList { get; set; }
    }

    public class moduleStateResponseModule
    {
        public int? selectedPatientId { get; set; }
    }

    public class runModuleResponse
    {
        public runModuleResponseModules modules { get; set; }
    }

    public class runModuleResponseModules
    {
        public runModuleRequestModule module { get; set; }
    }

    public class writeClinicalDataResponse
    {
    }
}
