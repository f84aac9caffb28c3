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
    public class readDemographicsResponseReferencesPractice {
        
        private string identityField;
        
        private string prac_idField;
        
        private string categoryField;
        
        private string nameField;
        
        private string mnemonicField;
        
        private string fundholdnoField;
        
        private string fhsaField;
        
        private string multisiteField;
        
        private string practnumField;
        
        private string fhsanumField;
        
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
        
        private string haField;
        
        private string pcgField;
        
        private string pctField;
        
        private string contractField;
        
        private string ccgField;
        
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
        public string category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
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
        public string mnemonic {
            get {
                return this.mnemonicField;
            }
            set {
                this.mnemonicField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string fundholdno {
            get {
                return this.fundholdnoField;
            }
            set {
                this.fundholdnoField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string fhsa {
            get {
                return this.fhsaField;
            }
            set {
                this.fhsaField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string multisite {
            get {
                return this.multisiteField;
            }
            set {
                this.multisiteField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string practnum {
            get {
                return this.practnumField;
            }
            set {
                this.practnumField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string fhsanum {
            get {
                return this.fhsanumField;
            }
            set {
                this.fhsanumField = value;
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
        public string ha {
            get {
                return this.haField;
            }
            set {
                this.haField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string pcg {
            get {
                return this.pcgField;
            }
            set {
                this.pcgField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string pct {
            get {
                return this.pctField;
            }
            set {
                this.pctField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string contract {
            get {
                return this.contractField;
            }
            set {
                this.contractField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ccg {
            get {
                return this.ccgField;
            }
            set {
                this.ccgField = value;
            }
        }
    }
}
