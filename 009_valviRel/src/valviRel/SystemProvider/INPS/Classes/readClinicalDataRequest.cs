namespace valviRel.SystemProvider.INPS.Classes
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class readClinicalDataRequest {
        
        private readClinicalDataRequestCodeList[] codeListField;
        
        private readClinicalDataRequestEventDate eventDateField;
        
        private readClinicalDataRequestEntryDate entryDateField;
        
        private readClinicalDataRequestAuthors authorsField;
        
        private int[] entitiesField;
        
        private int patient_idField;
        
        private bool patient_idFieldSpecified;
        
        private string descriptionField;
        
        [System.Xml.Serialization.XmlElementAttribute("codeList")]
        public readClinicalDataRequestCodeList[] codeList {
            get {
                return this.codeListField;
            }
            set {
                this.codeListField = value;
            }
        }
        
        public readClinicalDataRequestEventDate eventDate {
            get {
                return this.eventDateField;
            }
            set {
                this.eventDateField = value;
            }
        }
        
        public readClinicalDataRequestEntryDate entryDate {
            get {
                return this.entryDateField;
            }
            set {
                this.entryDateField = value;
            }
        }
        
        public readClinicalDataRequestAuthors authors {
            get {
                return this.authorsField;
            }
            set {
                this.authorsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayItemAttribute("entity", IsNullable=false)]
        public int[] entities {
            get {
                return this.entitiesField;
            }
            set {
                this.entitiesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int patient_id {
            get {
                return this.patient_idField;
            }
            set {
                this.patient_idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool patient_idSpecified {
            get {
                return this.patient_idFieldSpecified;
            }
            set {
                this.patient_idFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string description {
            get {
                return this.descriptionField;
            }
            set {
                this.descriptionField = value;
            }
        }
    }
}
