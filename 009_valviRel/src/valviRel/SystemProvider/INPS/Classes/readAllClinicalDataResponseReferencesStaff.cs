/*
 * Represents one staff record read from, or written to, the attributes of one XML element by
 * XmlSerializer, with one public property per attribute of the same name. Four attributes are
 * typed as DateTime (dob, joined, sysdate and validfrom), and each has a bool flag the serializer
 * uses to record presence on read and to decide whether to emit the attribute on write. Three of
 * those dates also have an underscore-prefixed string twin that holds a separate attribute as raw
 * text. All other values, including codes, flags and names, are plain strings that pass through
 * unparsed, so a missing attribute shows up as null rather than a default.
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
    public class readAllClinicalDataResponseReferencesStaff {
        
        /// <summary>
        /// Null when the identity attribute is missing; no format or uniqueness check is applied.
        /// </summary>
        private string identityField;
        
        private string prac_idField;
        
        private string surnameField;
        
        private string forename1Field;
        
        private string forename2Field;
        
        private string prev_nameField;
        
        private string titleField;
        
        /// <summary>
        /// Kept as the raw token from the XML; no mapping to an enum or code list happens here.
        /// </summary>
        private string sexField;
        
        /// <summary>
        /// Parsed by the serializer from the dob attribute; text it cannot parse makes the whole
        /// deserialization throw instead of leaving this field empty.
        /// </summary>
        private System.DateTime dobField;
        
        /// <summary>
        /// False unless dob was read or a caller sets it; while false, dob stays at
        /// DateTime.MinValue and is not written out.
        /// </summary>
        private bool dobFieldSpecified;
        
        /// <summary>
        /// Holds the separate _dob attribute as text; it is neither derived from nor copied into
        /// dobField.
        /// </summary>
        private string _dobField;
        
        /// <summary>
        /// Stored verbatim, including any spacing, because no normalisation happens in this class.
        /// </summary>
        private string postcodeField;
        
        private string employmentField;
        
        private string jobsharerField;
        
        private string roleField;
        
        /// <summary>
        /// Same handling as dob: parsed on read, DateTime.MinValue when absent.
        /// </summary>
        private System.DateTime joinedField;
        
        /// <summary>
        /// Presence flag for joined; both this and joinedField must be set for joined to be
        /// serialized.
        /// </summary>
        private bool joinedFieldSpecified;
        
        /// <summary>
        /// Raw text of the _joined attribute, independent of joinedField.
        /// </summary>
        private string _joinedField;
        
        private string insuranceField;
        
        private string insurenumField;
        
        private string specialtyField;
        
        private string interestField;
        
        private string chsField;
        
        private string maternityField;
        
        private string minorsurgField;
        
        private string contraceptField;
        
        private string mnemonicField;
        
        private string resp_partnField;
        
        private string ppa_noField;
        
        private string auditflagField;
        
        private string auditseqField;
        
        private string auditedField;
        
        private string operat_idField;
        
        /// <summary>
        /// Stays at DateTime.MinValue if the attribute is missing; use sysdateFieldSpecified to
        /// tell it apart from a real value.
        /// </summary>
        private System.DateTime sysdateField;
        
        /// <summary>
        /// Defaults to false, so objects built in code omit sysdate until this is set.
        /// </summary>
        private bool sysdateFieldSpecified;
        
        private string entity_idField;
        
        private System.DateTime validfromField;
        
        private bool validfromFieldSpecified;
        
        /// <summary>
        /// Text of the _validfrom attribute; there is no tie to validfromField.
        /// </summary>
        private string _validfromField;
        
        /// <summary>
        /// String, not bool, so any token the source uses is kept unchanged.
        /// </summary>
        private string inactiveField;
        
        private string print_cdField;
        
        /// <summary>
        /// Held as text so leading zeros in the code are preserved.
        /// </summary>
        private string gmpcodeField;
        
        private string caseloadField;
        
        /// <summary>
        /// This property is named foreign, so the serializer matches an attribute spelled exactly
        /// that way.
        /// </summary>
        private string foreignField;
        
        private string foreign_tyField;
        
        private string foreign_idField;
        
        private string form_idField;
        
        private string auth_roleField;
        
        /// <summary>
        /// A string flag like the rest; no bool conversion is applied.
        /// </summary>
        private string supp_prescField;
        
        private string inde_prescField;
        
        /// <summary>
        /// Raw text; null when the attribute is absent.
        /// </summary>
        private string rbac_grpField;
        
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
        public string surname {
            get {
                return this.surnameField;
            }
            set {
                this.surnameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string forename1 {
            get {
                return this.forename1Field;
            }
            set {
                this.forename1Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string forename2 {
            get {
                return this.forename2Field;
            }
            set {
                this.forename2Field = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string prev_name {
            get {
                return this.prev_nameField;
            }
            set {
                this.prev_nameField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string sex {
            get {
                return this.sexField;
            }
            set {
                this.sexField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime dob {
            // Returns DateTime.MinValue when dob was absent; check dobSpecified first.
            get {
                return this.dobField;
            }
            set {
                // Setting dob leaves dobSpecified unchanged; without that flag the value is
                // dropped when serialized.
                this.dobField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool dobSpecified {
            // XmlSerializer sets this on read when dob is present and checks it on write;
            // XmlIgnore only keeps the flag out of the XML.
            get {
                return this.dobFieldSpecified;
            }
            set {
                this.dobFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string _dob {
            // Any text is accepted here, unlike dob, which must parse as a DateTime.
            get {
                return this._dobField;
            }
            set {
                this._dobField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string postcode {
            get {
                return this.postcodeField;
            }
            set {
                this.postcodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string employment {
            get {
                return this.employmentField;
            }
            set {
                this.employmentField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string jobsharer {
            get {
                return this.jobsharerField;
            }
            set {
                this.jobsharerField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string role {
            get {
                return this.roleField;
            }
            set {
                this.roleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime joined {
            // DateTime.MinValue means joined was not read, unless a caller set it deliberately;
            // joinedSpecified tells the cases apart.
            get {
                return this.joinedField;
            }
            set {
                // Pair this with joinedSpecified = true when building output, or joined is not
                // emitted.
                this.joinedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool joinedSpecified {
            // The serializer fills and reads this flag using the member-name-plus-Specified
            // pattern.
            get {
                return this.joinedFieldSpecified;
            }
            set {
                this.joinedFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string _joined {
            // Returns the raw _joined text or null; no parsing is attempted.
            get {
                return this._joinedField;
            }
            set {
                this._joinedField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string insurance {
            get {
                return this.insuranceField;
            }
            set {
                this.insuranceField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string insurenum {
            get {
                return this.insurenumField;
            }
            set {
                this.insurenumField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string specialty {
            get {
                return this.specialtyField;
            }
            set {
                this.specialtyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string interest {
            get {
                return this.interestField;
            }
            set {
                this.interestField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string chs {
            get {
                return this.chsField;
            }
            set {
                this.chsField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string maternity {
            get {
                return this.maternityField;
            }
            set {
                this.maternityField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string minorsurg {
            get {
                return this.minorsurgField;
            }
            set {
                this.minorsurgField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string contracept {
            get {
                return this.contraceptField;
            }
            set {
                this.contraceptField = value;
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
        public string resp_partn {
            get {
                return this.resp_partnField;
            }
            set {
                this.resp_partnField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ppa_no {
            get {
                return this.ppa_noField;
            }
            set {
                this.ppa_noField = value;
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
            // Returns DateTime.MinValue if sysdate was absent; read sysdateSpecified before use.
            get {
                return this.sysdateField;
            }
            set {
                this.sysdateField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool sysdateSpecified {
            // True only after sysdate is read from XML or a caller sets it.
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
            // Same rule as the other dates: DateTime.MinValue when absent.
            get {
                return this.validfromField;
            }
            set {
                this.validfromField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool validfromSpecified {
            // Governs whether validfrom is written; false keeps it out of the output.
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
            // Raw text of _validfrom, separate from validfrom.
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
            // Returns the token unchanged; interpreting it is up to the caller.
            get {
                return this.inactiveField;
            }
            set {
                this.inactiveField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string print_cd {
            get {
                return this.print_cdField;
            }
            set {
                this.print_cdField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string gmpcode {
            // Null when the attribute is missing; the text is not checked.
            get {
                return this.gmpcodeField;
            }
            set {
                this.gmpcodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string caseload {
            get {
                return this.caseloadField;
            }
            set {
                this.caseloadField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string foreign {
            // Returns the raw value of the foreign attribute or null.
            get {
                return this.foreignField;
            }
            set {
                this.foreignField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string foreign_ty {
            get {
                return this.foreign_tyField;
            }
            set {
                this.foreign_tyField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string foreign_id {
            get {
                return this.foreign_idField;
            }
            set {
                this.foreign_idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string form_id {
            get {
                return this.form_idField;
            }
            set {
                this.form_idField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string auth_role {
            get {
                return this.auth_roleField;
            }
            set {
                this.auth_roleField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string supp_presc {
            // String flag, stored as read.
            get {
                return this.supp_prescField;
            }
            set {
                this.supp_prescField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string inde_presc {
            get {
                return this.inde_prescField;
            }
            set {
                this.inde_prescField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string rbac_grp {
            // Returns the rbac_grp text unchanged, or null.
            get {
                return this.rbac_grpField;
            }
            set {
                // A null value makes the serializer leave the rbac_grp attribute out on write.
                this.rbac_grpField = value;
            }
        }
    }
}
