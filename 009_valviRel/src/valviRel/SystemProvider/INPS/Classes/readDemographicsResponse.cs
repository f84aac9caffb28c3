namespace valviRel.SystemProvider.INPS.Classes
{
    using System;
    using System.Diagnostics;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class readDemographicsResponse {
        
        private readDemographicsResponsePatient patientField;
        
        private readDemographicsResponseNewadd newaddField;
        
        private readDemographicsResponseTelephone[] telephoneField;
        
        /// <remarks/>
        public readDemographicsResponsePatient patient {
            get {
                return this.patientField;
            }
            set {
                this.patientField = value;
            }
        }
        
        /// <remarks/>
        public readDemographicsResponseNewadd newadd {
            get {
                return this.newaddField;
            }
            set {
                this.newaddField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("telephone")]
        public readDemographicsResponseTelephone[] telephone {
            get {
                return this.telephoneField;
            }
            set {
                this.telephoneField = value;
            }
        }
    }
}
