namespace valviRel.SystemProvider.INPS.Classes
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    public class Module {
        
        private string nameField;
        
        private string idField;
        
        private string instanceIdField;
        
        private string startTimeField;
        
        private int selectedPatientIdField;
        
        private bool selectedPatientIdFieldSpecified;
        
        private string openConsultationIdField;
        
        private string zOrderField;
        
        private string hostField;
        
        private string hWndField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string instanceId {
            get {
                return this.instanceIdField;
            }
            set {
                this.instanceIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string startTime {
            get {
                return this.startTimeField;
            }
            set {
                this.startTimeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int selectedPatientId {
            get {
                return this.selectedPatientIdField;
            }
            set {
                this.selectedPatientIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool selectedPatientIdSpecified {
            get {
                return this.selectedPatientIdFieldSpecified;
            }
            set {
                this.selectedPatientIdFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string openConsultationId {
            get {
                return this.openConsultationIdField;
            }
            set {
                this.openConsultationIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string zOrder {
            get {
                return this.zOrderField;
            }
            set {
                this.zOrderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string host {
            get {
                return this.hostField;
            }
            set {
                this.hostField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string hWnd {
            get {
                return this.hWndField;
            }
            set {
                this.hWndField = value;
            }
        }
    }
}
