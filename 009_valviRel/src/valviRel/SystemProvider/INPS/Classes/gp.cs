using System;

namespace valviRel.SystemProvider.INPS.Classes
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class gp {
        
        private object staff_idField;
        
        private object gmpcodeField;
        
        private codelist[] codesField;
        
        private object surnameField;
        
        private object forenameField;
        
        private object middlenameField;
        
        private object suffixField;
        
        private object prefixField;
        
        private object ireferenceField;
        
        /// <remarks/>
        public object staff_id {
            get {
                return this.staff_idField;
            }
            set {
                this.staff_idField = value;
            }
        }
        
        /// <remarks/>
        public object gmpcode {
            get {
                return this.gmpcodeField;
            }
            set {
                this.gmpcodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("codes")]
        public codelist[] codes {
            get {
                return this.codesField;
            }
            set {
                this.codesField = value;
            }
        }
        
        /// <remarks/>
        public object surname {
            get {
                return this.surnameField;
            }
            set {
                this.surnameField = value;
            }
        }
        
        /// <remarks/>
        public object forename {
            get {
                return this.forenameField;
            }
            set {
                this.forenameField = value;
            }
        }
        
        /// <remarks/>
        public object middlename {
            get {
                return this.middlenameField;
            }
            set {
                this.middlenameField = value;
            }
        }
        
        /// <remarks/>
        public object suffix {
            get {
                return this.suffixField;
            }
            set {
                this.suffixField = value;
            }
        }
        
        /// <remarks/>
        public object prefix {
            get {
                return this.prefixField;
            }
            set {
                this.prefixField = value;
            }
        }
        
        /// <remarks/>
        public object ireference {
            get {
                return this.ireferenceField;
            }
            set {
                this.ireferenceField = value;
            }
        }
    }
}
