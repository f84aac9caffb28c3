using System;

namespace valviRel.SystemProvider.INPS.Classes
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class message {
        
        private object idField;
        
        private alt_id[] alt_idField;
        
        private gp clinicianField;
        
        private object xmlField;
        
        private cs_bool archiveField;
        
        private bool archiveFieldSpecified;
        
        private object filing_statusField;
        
        private object agencyField;
        
        /// <remarks/>
        public object id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("alt_id")]
        public alt_id[] alt_id {
            get {
                return this.alt_idField;
            }
            set {
                this.alt_idField = value;
            }
        }
        
        /// <remarks/>
        public gp clinician {
            get {
                return this.clinicianField;
            }
            set {
                this.clinicianField = value;
            }
        }
        
        /// <remarks/>
        public object xml {
            get {
                return this.xmlField;
            }
            set {
                this.xmlField = value;
            }
        }
        
        /// <remarks/>
        public cs_bool archive {
            get {
                return this.archiveField;
            }
            set {
                this.archiveField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool archiveSpecified {
            get {
                return this.archiveFieldSpecified;
            }
            set {
                this.archiveFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        public object filing_status {
            get {
                return this.filing_statusField;
            }
            set {
                this.filing_statusField = value;
            }
        }
        
        /// <remarks/>
        public object agency {
            get {
                return this.agencyField;
            }
            set {
                this.agencyField = value;
            }
        }
    }
}
