/*
 * Carries one practice record as the flat attribute set of one XML element, filled and emitted by
 * XmlSerializer through public properties. Because each XmlAttribute carries no explicit name, the
 * property name is the attribute name; renaming a property changes the XML it matches, and an
 * attribute with no matching property is skipped on read. Most values stay as strings, so anything
 * the XML contains passes through unparsed. Only sysdate and validfrom are typed as DateTime, and
 * each has a presence flag the serializer keeps in step with the attribute.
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
    public class readAllClinicalDataResponseReferencesPractice {
        
        /// <summary>
        /// Null when the element has no identity attribute; no uniqueness or format rule is applied
        /// here.
        /// </summary>
        private string identityField;
        
        private string prac_idField;
        
        private string categoryField;
        
        private string nameField;
        
        private string mnemonicField;
        
        /// <summary>
        /// Held as text, so leading zeros or padding in the attribute survive a round trip that a
        /// numeric type would lose.
        /// </summary>
        private string fundholdnoField;
        
        private string fhsaField;
        
        /// <summary>
        /// String, not bool: the raw token is kept, and no true or false mapping happens in this
        /// class.
        /// </summary>
        private string multisiteField;
        
        private string practnumField;
        
        private string fhsanumField;
        
        private string auditflagField;
        
        private string auditseqField;
        
        private string auditedField;
        
        private string operat_idField;
        
        /// <summary>
        /// Left at DateTime.MinValue when the sysdate attribute is missing; sysdateFieldSpecified
        /// is the only sign of whether it was present.
        /// </summary>
        private System.DateTime sysdateField;
        
        /// <summary>
        /// Defaults to false, which keeps sysdate out of the output for objects built in code until
        /// the flag is set.
        /// </summary>
        private bool sysdateFieldSpecified;
        
        private string entity_idField;
        
        private System.DateTime validfromField;
        
        private bool validfromFieldSpecified;
        
        /// <summary>
        /// Text of the separate _validfrom attribute; it is unrelated in code to validfromField, so
        /// setting one leaves the other as it was.
        /// </summary>
        private string _validfromField;
        
        private string inactiveField;
        
        private string haField;
        
        private string pcgField;
        
        private string pctField;

        /// <summary>
        /// Like the other string attributes, null when absent; a new attribute needs its own field
        /// plus a public XmlAttribute property, because the serializer works only through public
        /// read/write members.
        /// </summary>
        private string contractField;

        /// <summary>
        /// Stored as text only; nothing here checks it against any other field.
        /// </summary>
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
            // Returns DateTime.MinValue when the attribute was not read, so check sysdateSpecified
            // before treating the value as a real time.
            get {
                return this.sysdateField;
            }
            set {
                // Does not set sysdateSpecified; a caller writing XML must set that flag as well,
                // or the value is not emitted.
                this.sysdateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool sysdateSpecified {
            // The serializer sets this on read when sysdate is present and reads it on write;
            // XmlIgnore only stops the flag itself from becoming an attribute.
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
                // Same rule as sysdate: the value is written only if validfromSpecified is also
                // true.
                this.validfromField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool validfromSpecified {
            // Presence flag for validfrom; it stays false when the element lacks the attribute,
            // and validfrom then stays at its default.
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
            // Accepts any text, whereas validfrom text that cannot be parsed as a DateTime makes
            // deserialization throw.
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
            // String token returned exactly as read; comparisons against it depend on the exact
            // spelling the source uses.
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
            // Null when absent, like every string attribute in this class.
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
        public string contract
        {
            get
            {
                // Returns null if the XML lacked a contract attribute, so guard before
                // dereferencing.
                return this.contractField;
            }
            set
            {
                this.contractField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ccg
        {
            get
            {
                // Returns the raw ccg text or null; there is no default value.
                return this.ccgField;
            }
            set
            {
                // A null value makes the serializer omit the ccg attribute on output.
                this.ccgField = value;
            }
        }
    }
}
