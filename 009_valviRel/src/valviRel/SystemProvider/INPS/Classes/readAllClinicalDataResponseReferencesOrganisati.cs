/*
 * Holds one organisation record as XmlSerializer reads it from, or writes it to, the attributes of
 * a single XML element. Each public property maps to an attribute with the same name, and the
 * class does nothing beyond storing what it is given. Text attributes land in string fields
 * unchanged, so a missing attribute leaves null and no format check runs on them. The two DateTime
 * attributes are parsed by the serializer, and each has a bool flag that records whether the
 * attribute was present on read and decides whether it is written on output.
 */
namespace valviRel.SystemProvider.INPS.Classes
{
    using System;
    using System.ComponentModel;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class readAllClinicalDataResponseReferencesOrganisati {
        
        /// <summary>
        /// Raw text of the identity attribute; it is null until set or when the XML omits it, and
        /// it is never converted to a number.
        /// </summary>
        private string identityField;
        
        private string prac_idField;
        
        private string typeField;
        
        /// <summary>
        /// Stored as given: an attribute written with an empty value yields an empty string, while
        /// a missing attribute yields null, so readers may need to handle both.
        /// </summary>
        private string selcodeField;
        
        private string nameField;
        
        private string providerField;
        
        private string auditflagField;
        
        private string auditseqField;
        
        private string auditedField;
        
        private string operat_idField;
        
        /// <summary>
        /// Receives the parsed sysdate attribute; when the attribute is absent it stays at
        /// DateTime.MinValue, which can be told apart from a real value only through
        /// sysdateFieldSpecified.
        /// </summary>
        private System.DateTime sysdateField;
        
        /// <summary>
        /// False by default, so a newly constructed object leaves sysdate out of serialized XML
        /// until this is set to true.
        /// </summary>
        private bool sysdateFieldSpecified;
        
        private string entity_idField;
        
        private System.DateTime validfromField;
        
        private bool validfromFieldSpecified;
        
        /// <summary>
        /// Separate from validfromField: it holds the text of a distinct attribute named
        /// _validfrom, and nothing in this class copies or converts between the two.
        /// </summary>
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
                // Assigning a date does not touch sysdateSpecified, so code that builds XML must
                // set both, or the date is dropped on output.
                this.sysdateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool sysdateSpecified {
            // XmlSerializer applies the member-name-plus-Specified pattern even though XmlIgnore
            // keeps this out of the XML: it sets true when sysdate is read and checks it before
            // writing sysdate.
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
                // As with sysdate, this setter leaves validfromSpecified unchanged; a date set
                // without the flag is not written.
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
            // Plain string, so any text is accepted on read, whereas text in validfrom that the
            // serializer cannot parse as a DateTime makes deserialization throw.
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
            // Kept as a string rather than a bool, so whatever token the XML uses is returned
            // unchanged and must be interpreted by the code that reads it.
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
            // String rather than numeric, so the serializer never rejects a non-numeric value
            // here; an attribute such as 12.5 is held as the four-character text "12.5" and needs
            // an explicit parse before any arithmetic.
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
            // Same handling as footmiles: text is held unchanged and nothing checks that it is
            // numeric.
            get {
                return this.watermilesField;
            }
            set {
                this.watermilesField = value;
            }
        }
    }
}
