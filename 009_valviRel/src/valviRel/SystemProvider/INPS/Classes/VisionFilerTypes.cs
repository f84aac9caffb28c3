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
}
