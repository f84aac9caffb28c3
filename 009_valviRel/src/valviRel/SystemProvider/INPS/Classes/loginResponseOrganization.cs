/*
 * Holds two string values, each read from and written to an XML attribute named exactly like its
 * property. It has no XmlRoot, so the element name comes from whichever member of a containing
 * type refers to it.
 */
namespace valviRel.SystemProvider.INPS.Classes
{
    using System.Xml.Serialization;

    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class loginResponseOrganization {
    
        private string organisationNameField;
        
        private string organisationOcsCodeField;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string organisationName {
            get {
                return this.organisationNameField;
            }
            set {
                this.organisationNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string organisationOcsCode {
            get {
                return this.organisationOcsCodeField;
            }
            set {
                this.organisationOcsCodeField = value;
            }
        }
    }
}
