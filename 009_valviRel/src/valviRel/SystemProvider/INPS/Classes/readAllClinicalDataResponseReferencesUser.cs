/*
 * Maps one user record onto the attributes of one XML element for XmlSerializer, with each public
 * property named exactly like the attribute it reads or writes. Nearly every value is a string
 * that is stored and returned unchanged, so a missing attribute gives null and no content is
 * validated. sysdate and validfrom are the DateTime members; each has a presence flag that the
 * serializer sets when the attribute is read and checks before writing it. The class holds no
 * logic, so any link between its values and other records is made outside this class.
 */
namespace valviRel.SystemProvider.INPS.Classes
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public class readAllClinicalDataResponseReferencesUser
    {
        /// <summary>
        /// Null if the XML lacks identity; no check is applied.
        /// </summary>
        private string identityField;

        private string prac_idField;

        /// <summary>
        /// Plain text; nothing in this class checks that it matches any other record.
        /// </summary>
        private string staff_idField;

        private string login_nameField;

        /// <summary>
        /// Held as whatever text the attribute contains; this class neither transforms nor checks
        /// it, and it is written back out whenever it is non-null.
        /// </summary>
        private string passwordField;

        /// <summary>
        /// String, not a number, so ordering or range checks need an explicit parse.
        /// </summary>
        private string user_levelField;

        /// <summary>
        /// One of several *_id strings kept as raw text; none is parsed or validated here.
        /// </summary>
        private string drugfrm_idField;

        private string readfrm_idField;

        private string testfrm_idField;

        private string refefrm_idField;

        private string recafrm_idField;

        private string advifrm_idField;

        private string treafrm_idField;

        private string drug_selbyField;

        private string read_selecField;

        private string immuform_iField;

        private string auditflagField;

        private string auditseqField;

        private string auditedField;

        private string operat_idField;

        /// <summary>
        /// Left at DateTime.MinValue when sysdate is absent; sysdateFieldSpecified records whether
        /// it was read.
        /// </summary>
        private System.DateTime sysdateField;

        /// <summary>
        /// Defaults to false, which keeps sysdate out of output for objects built in code until
        /// set.
        /// </summary>
        private bool sysdateFieldSpecified;

        private string entity_idField;

        private System.DateTime validfromField;

        private bool validfromFieldSpecified;

        /// <summary>
        /// Text of a distinct _validfrom attribute, unrelated in code to validfromField.
        /// </summary>
        private string _validfromField;

        /// <summary>
        /// Token kept exactly as read; there is no bool conversion.
        /// </summary>
        private string inactiveField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string identity
        {
            get
            {
                return this.identityField;
            }
            set
            {
                this.identityField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string prac_id
        {
            get
            {
                return this.prac_idField;
            }
            set
            {
                this.prac_idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string staff_id
        {
            get
            {
                return this.staff_idField;
            }
            set
            {
                this.staff_idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string login_name
        {
            get
            {
                // Returns the login_name text unchanged, or null when absent.
                return this.login_nameField;
            }
            set
            {
                this.login_nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string password
        {
            get
            {
                // Returns exactly the text that was read or assigned; this class does not
                // transform it.
                return this.passwordField;
            }
            set
            {
                // Setting null removes the password attribute from serialized output; any non-null
                // value is written as given.
                this.passwordField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string user_level
        {
            get
            {
                // Raw text; callers comparing levels must parse it themselves.
                return this.user_levelField;
            }
            set
            {
                this.user_levelField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string drugfrm_id
        {
            get
            {
                return this.drugfrm_idField;
            }
            set
            {
                this.drugfrm_idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string readfrm_id
        {
            get
            {
                return this.readfrm_idField;
            }
            set
            {
                this.readfrm_idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string testfrm_id
        {
            get
            {
                return this.testfrm_idField;
            }
            set
            {
                this.testfrm_idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string refefrm_id
        {
            get
            {
                return this.refefrm_idField;
            }
            set
            {
                this.refefrm_idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string recafrm_id
        {
            get
            {
                return this.recafrm_idField;
            }
            set
            {
                this.recafrm_idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string advifrm_id
        {
            get
            {
                return this.advifrm_idField;
            }
            set
            {
                this.advifrm_idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string treafrm_id
        {
            get
            {
                return this.treafrm_idField;
            }
            set
            {
                this.treafrm_idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string drug_selby
        {
            get
            {
                return this.drug_selbyField;
            }
            set
            {
                this.drug_selbyField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string read_selec
        {
            get
            {
                return this.read_selecField;
            }
            set
            {
                this.read_selecField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string immuform_i
        {
            get
            {
                return this.immuform_iField;
            }
            set
            {
                this.immuform_iField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string auditflag
        {
            get
            {
                return this.auditflagField;
            }
            set
            {
                this.auditflagField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string auditseq
        {
            get
            {
                return this.auditseqField;
            }
            set
            {
                this.auditseqField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string audited
        {
            get
            {
                return this.auditedField;
            }
            set
            {
                this.auditedField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string operat_id
        {
            get
            {
                return this.operat_idField;
            }
            set
            {
                this.operat_idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime sysdate
        {
            get
            {
                // DateTime.MinValue here means the attribute was missing, unless sysdateSpecified
                // says otherwise.
                return this.sysdateField;
            }
            set
            {
                // Does not set sysdateSpecified; set both when preparing XML, or the date is
                // omitted.
                this.sysdateField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool sysdateSpecified
        {
            get
            {
                // The serializer uses this flag through the Specified naming pattern, even though
                // XmlIgnore keeps it from being an attribute.
                return this.sysdateFieldSpecified;
            }
            set
            {
                this.sysdateFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string entity_id
        {
            get
            {
                return this.entity_idField;
            }
            set
            {
                this.entity_idField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime validfrom
        {
            get
            {
                // Returns DateTime.MinValue when validfrom was not present; check
                // validfromSpecified first.
                return this.validfromField;
            }
            set
            {
                this.validfromField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool validfromSpecified
        {
            get
            {
                // True after validfrom is read from XML or set by a caller; controls whether
                // validfrom is written.
                return this.validfromFieldSpecified;
            }
            set
            {
                this.validfromFieldSpecified = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string _validfrom
        {
            get
            {
                // Any text is accepted, unlike validfrom, where text that cannot be parsed as a
                // DateTime makes deserialization throw.
                return this._validfromField;
            }
            set
            {
                this._validfromField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string inactive
        {
            get
            {
                // Returns the token as read, or null.
                return this.inactiveField;
            }
            set
            {
                // A null value makes the serializer omit the inactive attribute.
                this.inactiveField = value;
            }
        }
    }
}
