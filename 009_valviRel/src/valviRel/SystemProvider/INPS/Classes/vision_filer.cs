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
    [System.Xml.Serialization.XmlRootAttribute("writeClinicalDataRequest", Namespace="", IsNullable=false)]
    public class vision_filer1 : vision_filer {
    }
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class vision_filer {
        
        private options optionsField;
        
        private gp clinicianField;
        
        private patient itemField;
        
        private vision_filerAddConsultation[] addField;
        
        private vision_filerAgents agentsField;
        
        /// <remarks/>
        public options options {
            get {
                return this.optionsField;
            }
            set {
                this.optionsField = value;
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
        [System.Xml.Serialization.XmlElementAttribute("patient")]
        public patient Item {
            get {
                return this.itemField;
            }
            set {
                this.itemField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("consultation", typeof(vision_filerAddConsultation), IsNullable=false)]
        public vision_filerAddConsultation[] add {
            get {
                return this.addField;
            }
            set {
                this.addField = value;
            }
        }
        
        /// <remarks/>
        public vision_filerAgents agents {
            get {
                return this.agentsField;
            }
            set {
                this.agentsField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class options {
        
        private validation validationField;

        public options() {
            this.validationField = validation.IGNORE_ERRORS;
        }

        /// <remarks/>
        [System.ComponentModel.DefaultValueAttribute(validation.IGNORE_ERRORS)]
        public validation validation {
            get {
                return this.validationField;
            }
            set {
                this.validationField = value;
            }
        }
    }
}
