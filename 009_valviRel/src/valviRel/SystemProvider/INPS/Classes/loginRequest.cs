/*
 * Declares the root XML element loginRequest, with no namespace, whose five properties are each
 * written as an XML attribute of the same name. Attribute names come from the property names
 * exactly and are case-sensitive, so renaming a property changes the XML. A string property left
 * null is left out of the XML. systemVersion is a non-nullable decimal with no Specified flag, so
 * it is always written, as 0 if never set.
 */
namespace valviRel.SystemProvider.INPS.Classes
{
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class loginRequest {
    
        private string systemField;
        
        private decimal systemVersionField;
        
        private string systemCodeField;
        
        private string supplierField;
        
        private string supplierCodeField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string system {
            get {
                return this.systemField;
            }
            set {
                this.systemField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public decimal systemVersion {
            get {
                return this.systemVersionField;
            }
            set {
                this.systemVersionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string systemCode {
            get {
                return this.systemCodeField;
            }
            set {
                this.systemCodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string supplier {
            get {
                return this.supplierField;
            }
            set {
                this.supplierField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string supplierCode {
            get {
                return this.supplierCodeField;
            }
            set {
                this.supplierCodeField = value;
            }
        }
    }
}
