using System;

namespace valviRel.SystemProvider.INPS.Classes
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class codelist {
        
        private object codeField;
        
        private object qualifierField;
        
        private object agencyField;
        
        /// <remarks/>
        public object code {
            get {
                return this.codeField;
            }
            set {
                this.codeField = value;
            }
        }
        
        /// <remarks/>
        public object qualifier {
            get {
                return this.qualifierField;
            }
            set {
                this.qualifierField = value;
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
