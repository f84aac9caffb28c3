/*
 * Carries seven string values for a user, each mapped to an XML attribute with the property's
 * exact, case-sensitive name. It has no XmlRoot, so it is serialized only as a child element named
 * by the member that holds it. When the XML lacks an attribute, the matching property is null
 * after deserializing. When a property is null, its attribute is not written.
 */
namespace valviRel.SystemProvider.INPS.Classes
{
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class loginResponseUser {
    
        private string loginNameField;
        
        private string urpField;
        
        private string urpNameField;
        
        private string sdsIdField;
        
        private string ocsCodeField;
        
        private string fullnameField;
        
        private string staffIdField;
        
        /// <summary>
        /// The accessors only store and return the values, with no trimming or checks. So urp,
        /// sdsId, ocsCode and staffId keep whatever text the XML held, and an empty attribute gives
        /// an empty string rather than null.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string loginName {
            get {
                return this.loginNameField;
            }
            set {
                this.loginNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string urp {
            get {
                return this.urpField;
            }
            set {
                this.urpField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string urpName {
            get {
                return this.urpNameField;
            }
            set {
                this.urpNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string sdsId {
            get {
                return this.sdsIdField;
            }
            set {
                this.sdsIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ocsCode {
            get {
                return this.ocsCodeField;
            }
            set {
                this.ocsCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string fullname {
            get {
                return this.fullnameField;
            }
            set {
                this.fullnameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string staffId {
            get {
                return this.staffIdField;
            }
            set {
                this.staffIdField = value;
            }
        }
    }
}
