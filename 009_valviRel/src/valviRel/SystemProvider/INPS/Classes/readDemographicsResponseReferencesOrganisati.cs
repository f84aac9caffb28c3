namespace valviRel.SystemProvider.INPS.Classes
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Web.Services;
    using System.Web.Services.Description;
    using System.Web.Services.Protocols;
    using System.Xml.Serialization;
    

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class readDemographicsResponseReferencesOrganisati {
        
        private string identityField;
        
        private string prac_idField;
        
        private string typeField;
        
        private string selcodeField;
        
        private string nameField;
        
        private string providerField;
        
        private string auditflagField;
        
        private string auditseqField;
        
        private string auditedField;
        
        private string operat_idField;
        
        private System.DateTime sysdateField;
        
        private bool sysdateFieldSpecified;
        
        private string entity_idField;
        
        private System.DateTime validfromField;
        
        private bool validfromFieldSpecified;
        
        private string _validfromField;
        
        private string inactiveField;
        
        private string reglinkField;
        
        private string footmilesField;
        
        private string watermilesField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string identity {
            get {
                return this.identityField;
            }
            set {
                this.identityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string prac_id {
            get {
                return this.prac_idField;
            }
            set {
                this.prac_idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string type {
            get {
                return this.typeField;
            }
            set {
                this.typeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string selcode {
            get {
                return this.selcodeField;
            }
            set {
                this.selcodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string provider {
            get {
                return this.providerField;
            }
            set {
                this.providerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string auditflag {
            get {
                return this.auditflagField;
            }
            set {
                this.auditflagField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string auditseq {
            get {
                return this.auditseqField;
            }
            set {
                this.auditseqField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string audited {
            get {
                return this.auditedField;
            }
            set {
                this.auditedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string operat_id {
            get {
                return this.operat_idField;
            }
            set {
                this.operat_idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime sysdate {
            get {
                return this.sysdateField;
            }
            set {
                this.sysdateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool sysdateSpecified {
            get {
                return this.sysdateFieldSpecified;
            }
            set {
                this.sysdateFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string entity_id {
            get {
                return this.entity_idField;
            }
            set {
                this.entity_idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime validfrom {
            get {
                return this.validfromField;
            }
            set {
                this.validfromField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool validfromSpecified {
            get {
                return this.validfromFieldSpecified;
            }
            set {
                this.validfromFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string _validfrom {
            get {
                return this._validfromField;
            }
            set {
                this._validfromField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string inactive {
            get {
                return this.inactiveField;
            }
            set {
                this.inactiveField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string reglink {
            get {
                return this.reglinkField;
            }
            set {
                this.reglinkField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string footmiles {
            get {
                return this.footmilesField;
            }
            set {
                this.footmilesField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string watermiles {
            get {
                return this.watermilesField;
            }
            set {
                this.watermilesField = value;
            }
        }
    }
}
