namespace valviRel.SystemProvider.INPS.Classes
{
    using System.Xml.Serialization;


    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class readDemographicsResponsePatient {
        
        private string identityField;
        
        private string prac_idField;
        
        private string address_idField;
        
        private string ri_codeField;
        
        private string surnameField;
        
        private string forename1Field;
        
        private string forename2Field;
        
        private string soundnameField;
        
        private string dhaField;
        
        private string fhsaField;
        
        private string nhs_noField;
        
        private string newnhsnoField;
        
        private string chi_noField;
        
        private string sexField;


        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string identity {
            get {
                return this.identityField;
            }
            set {
                this.identityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string prac_id {
            get {
                return this.prac_idField;
            }
            set {
                this.prac_idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string address_id {
            get {
                return this.address_idField;
            }
            set {
                this.address_idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ri_code {
            get {
                return this.ri_codeField;
            }
            set {
                this.ri_codeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string surname {
            get {
                return this.surnameField;
            }
            set {
                this.surnameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string forename1 {
            get {
                return this.forename1Field;
            }
            set {
                this.forename1Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string forename2 {
            get {
                return this.forename2Field;
            }
            set {
                this.forename2Field = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string soundname {
            get {
                return this.soundnameField;
            }
            set {
                this.soundnameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string dha {
            get {
                return this.dhaField;
            }
            set {
                this.dhaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string fhsa {
            get {
                return this.fhsaField;
            }
            set {
                this.fhsaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string nhs_no {
            get {
                return this.nhs_noField;
            }
            set {
                this.nhs_noField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string newnhsno {
            get {
                return this.newnhsnoField;
            }
            set {
                this.newnhsnoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string chi_no {
            get {
                return this.chi_noField;
            }
            set {
                this.chi_noField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string sex {
            get {
                return this.sexField;
            }
            set {
                this.sexField = value;
            }
        }
        
        private System.DateTime dobField;
        
        private bool dobFieldSpecified;

        private string _dobField;
        
        private string birthplaceField;
        
        private string marriedField;
        
        private string titleField;
        
        private string house_rankField;
        
        private string reg_statusField;
        
        private string acceptanceField;
        
        private string provisionaField;
        
        private string freezeField;
        
        private System.DateTime appliedField;
        
        private bool appliedFieldSpecified;
        private string _appliedField;
        
        private string reg_gpField;
        
        private string usual_gpField;
        
        private string prev_gpField;
        
        private string prev_fhsaField;


        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime dob {
            get {
                return this.dobField;
            }
            set {
                this.dobField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool dobSpecified {
            get {
                return this.dobFieldSpecified;
            }
            set {
                this.dobFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string _dob {
            get {
                return this._dobField;
            }
            set {
                this._dobField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string birthplace {
            get {
                return this.birthplaceField;
            }
            set {
                this.birthplaceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string married {
            get {
                return this.marriedField;
            }
            set {
                this.marriedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string title {
            get {
                return this.titleField;
            }
            set {
                this.titleField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string house_rank {
            get {
                return this.house_rankField;
            }
            set {
                this.house_rankField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string reg_status {
            get {
                return this.reg_statusField;
            }
            set {
                this.reg_statusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string acceptance {
            get {
                return this.acceptanceField;
            }
            set {
                this.acceptanceField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string provisiona {
            get {
                return this.provisionaField;
            }
            set {
                this.provisionaField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string freeze {
            get {
                return this.freezeField;
            }
            set {
                this.freezeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime applied {
            get {
                return this.appliedField;
            }
            set {
                this.appliedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool appliedSpecified {
            get {
                return this.appliedFieldSpecified;
            }
            set {
                this.appliedFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string _applied {
            get {
                return this._appliedField;
            }
            set {
                this._appliedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string reg_gp {
            get {
                return this.reg_gpField;
            }
            set {
                this.reg_gpField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string usual_gp {
            get {
                return this.usual_gpField;
            }
            set {
                this.usual_gpField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string prev_gp {
            get {
                return this.prev_gpField;
            }
            set {
                this.prev_gpField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string prev_fhsa {
            get {
                return this.prev_fhsaField;
            }
            set {
                this.prev_fhsaField = value;
            }
        }
        
        private string prev_nhsnoField;
        
        private string prev_nameField;
        
        private string vamp_pracField;
        
        private string vamp_idField;
        
        private string vamp_oldidField;
        
        private string notes_keptField;
        
        private string dispensingField;
        
        private string insure_orgField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string prev_nhsno {
            get {
                return this.prev_nhsnoField;
            }
            set {
                this.prev_nhsnoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string prev_name {
            get {
                return this.prev_nameField;
            }
            set {
                this.prev_nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string vamp_prac {
            get {
                return this.vamp_pracField;
            }
            set {
                this.vamp_pracField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string vamp_id {
            get {
                return this.vamp_idField;
            }
            set {
                this.vamp_idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string vamp_oldid {
            get {
                return this.vamp_oldidField;
            }
            set {
                this.vamp_oldidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string notes_kept {
            get {
                return this.notes_keptField;
            }
            set {
                this.notes_keptField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string dispensing {
            get {
                return this.dispensingField;
            }
            set {
                this.dispensingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string insure_org {
            get {
                return this.insure_orgField;
            }
            set {
                this.insure_orgField = value;
            }
        }
        
        private string insure_noField;
        
        private string prescribeField;
        
        private string tran_reasoField;
        
        private string capp_suppField;
        
        private string routeField;
        
        private string ruralField;
        
        private string walkingField;
        
        private string downloadnoField;
        
        private string serialField;
        
        private string socialField;
        
        private string languageField;
        
        private string religionField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string insure_no {
            get {
                return this.insure_noField;
            }
            set {
                this.insure_noField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string prescribe {
            get {
                return this.prescribeField;
            }
            set {
                this.prescribeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string tran_reaso {
            get {
                return this.tran_reasoField;
            }
            set {
                this.tran_reasoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string capp_supp {
            get {
                return this.capp_suppField;
            }
            set {
                this.capp_suppField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string route {
            get {
                return this.routeField;
            }
            set {
                this.routeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string rural {
            get {
                return this.ruralField;
            }
            set {
                this.ruralField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string walking {
            get {
                return this.walkingField;
            }
            set {
                this.walkingField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string downloadno {
            get {
                return this.downloadnoField;
            }
            set {
                this.downloadnoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string serial {
            get {
                return this.serialField;
            }
            set {
                this.serialField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string social {
            get {
                return this.socialField;
            }
            set {
                this.socialField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string language {
            get {
                return this.languageField;
            }
            set {
                this.languageField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string religion {
            get {
                return this.religionField;
            }
            set {
                this.religionField = value;
            }
        }
        
        private string source_regField;
        
        private string amendField;
        
        private string deductField;
        
        private string auditflagField;
        
        private string auditseqField;
        
        private string auditedField;
        
        private string operat_idField;
        
        private System.DateTime sysdateField;
        
        private bool sysdateFieldSpecified;
        
        private string entity_idField;
        
        private string fhsareqynField;
        
        private string fhsasentynField;
        
        private string cardtypeField;
        
        private System.DateTime acceptField;
        
        private bool acceptFieldSpecified;
        private string _acceptField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string source_reg {
            get {
                return this.source_regField;
            }
            set {
                this.source_regField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string amend {
            get {
                return this.amendField;
            }
            set {
                this.amendField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string deduct {
            get {
                return this.deductField;
            }
            set {
                this.deductField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string auditflag {
            get {
                return this.auditflagField;
            }
            set {
                this.auditflagField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string auditseq {
            get {
                return this.auditseqField;
            }
            set {
                this.auditseqField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string audited {
            get {
                return this.auditedField;
            }
            set {
                this.auditedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string operat_id {
            get {
                return this.operat_idField;
            }
            set {
                this.operat_idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime sysdate {
            get {
                return this.sysdateField;
            }
            set {
                this.sysdateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool sysdateSpecified {
            get {
                return this.sysdateFieldSpecified;
            }
            set {
                this.sysdateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string entity_id {
            get {
                return this.entity_idField;
            }
            set {
                this.entity_idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string fhsareqyn {
            get {
                return this.fhsareqynField;
            }
            set {
                this.fhsareqynField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string fhsasentyn {
            get {
                return this.fhsasentynField;
            }
            set {
                this.fhsasentynField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string cardtype {
            get {
                return this.cardtypeField;
            }
            set {
                this.cardtypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime accept {
            get {
                return this.acceptField;
            }
            set {
                this.acceptField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool acceptSpecified {
            get {
                return this.acceptFieldSpecified;
            }
            set {
                this.acceptFieldSpecified = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string _accept {
            get {
                return this._acceptField;
            }
            set {
                this._acceptField = value;
            }
        }
        
        private string chsregField;

        private string chsdrField;

        private string postcodeField;

        private string rfacompField;

        private string family_noField;

        private string pref_pharmField;

        private string birthsnameField;

        private string footmilesField;

        private string watermilesField;

        private string othforenamField;

        private string fp69ynField;

        private string fp69reasonField;

        private string gptpactionField;

        private string haField;

        private string spinField;

        private string cellField;

        private string establishField;

        private string hallField;

        private string entity_tyField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string chsreg {
            get {
                return this.chsregField;
            }
            set {
                this.chsregField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string chsdr {
            get {
                return this.chsdrField;
            }
            set {
                this.chsdrField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string postcode {
            get {
                return this.postcodeField;
            }
            set {
                this.postcodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string rfacomp {
            get {
                return this.rfacompField;
            }
            set {
                this.rfacompField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string family_no {
            get {
                return this.family_noField;
            }
            set {
                this.family_noField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string pref_pharm {
            get {
                return this.pref_pharmField;
            }
            set {
                this.pref_pharmField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string birthsname {
            get {
                return this.birthsnameField;
            }
            set {
                this.birthsnameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string footmiles {
            get {
                return this.footmilesField;
            }
            set {
                this.footmilesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string watermiles {
            get {
                return this.watermilesField;
            }
            set {
                this.watermilesField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string othforenam {
            get {
                return this.othforenamField;
            }
            set {
                this.othforenamField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string fp69yn {
            get {
                return this.fp69ynField;
            }
            set {
                this.fp69ynField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string fp69reason {
            get {
                return this.fp69reasonField;
            }
            set {
                this.fp69reasonField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string gptpaction {
            get {
                return this.gptpactionField;
            }
            set {
                this.gptpactionField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ha {
            get {
                return this.haField;
            }
            set {
                this.haField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string spin {
            get {
                return this.spinField;
            }
            set {
                this.spinField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string cell {
            get {
                return this.cellField;
            }
            set {
                this.cellField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string establish {
            get {
                return this.establishField;
            }
            set {
                this.establishField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string hall {
            get {
                return this.hallField;
            }
            set {
                this.hallField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string entity_ty {
            get {
                return this.entity_tyField;
            }
            set {
                this.entity_tyField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class readDemographicsResponseNewadd {
        
        private string identityField;
        
        private string prac_idField;
        
        private string categoryField;
        
        private string house_nameField;
        
        private string house_noField;
        
        private string road_nameField;
        
        private string local_nameField;
        
        private string town_nameField;
        
        private string county_namField;
        
        private string country_naField;
        
        private string postcodeField;
        
        private string auditflagField;
        
        private string auditseqField;
        
        private string auditedField;
        
        private string operat_idField;
        
        private System.DateTime sysdateField;
        
        private bool sysdateFieldSpecified;
        
        private string entity_idField;
        
        private string inactiveField;
        
        private string source_idField;
        
        private string source_tyField;
        
        private string master_idField;
        
        private string master_tyField;
        
        private string pds_idField;
        
        private string entity_tyField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string identity {
            get {
                return this.identityField;
            }
            set {
                this.identityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string prac_id {
            get {
                return this.prac_idField;
            }
            set {
                this.prac_idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string house_name {
            get {
                return this.house_nameField;
            }
            set {
                this.house_nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string house_no {
            get {
                return this.house_noField;
            }
            set {
                this.house_noField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string road_name {
            get {
                return this.road_nameField;
            }
            set {
                this.road_nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string local_name {
            get {
                return this.local_nameField;
            }
            set {
                this.local_nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string town_name {
            get {
                return this.town_nameField;
            }
            set {
                this.town_nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string county_nam {
            get {
                return this.county_namField;
            }
            set {
                this.county_namField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string country_na {
            get {
                return this.country_naField;
            }
            set {
                this.country_naField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string postcode {
            get {
                return this.postcodeField;
            }
            set {
                this.postcodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string auditflag {
            get {
                return this.auditflagField;
            }
            set {
                this.auditflagField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string auditseq {
            get {
                return this.auditseqField;
            }
            set {
                this.auditseqField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string audited {
            get {
                return this.auditedField;
            }
            set {
                this.auditedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string operat_id {
            get {
                return this.operat_idField;
            }
            set {
                this.operat_idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime sysdate {
            get {
                return this.sysdateField;
            }
            set {
                this.sysdateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool sysdateSpecified {
            get {
                return this.sysdateFieldSpecified;
            }
            set {
                this.sysdateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string entity_id {
            get {
                return this.entity_idField;
            }
            set {
                this.entity_idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string inactive {
            get {
                return this.inactiveField;
            }
            set {
                this.inactiveField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string source_id {
            get {
                return this.source_idField;
            }
            set {
                this.source_idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string source_ty {
            get {
                return this.source_tyField;
            }
            set {
                this.source_tyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string master_id {
            get {
                return this.master_idField;
            }
            set {
                this.master_idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string master_ty {
            get {
                return this.master_tyField;
            }
            set {
                this.master_tyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string pds_id {
            get {
                return this.pds_idField;
            }
            set {
                this.pds_idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string entity_ty {
            get {
                return this.entity_tyField;
            }
            set {
                this.entity_tyField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class readDemographicsResponseTelephone {
        
        private string identityField;
        
        private string prac_idField;
        
        private string categoryField;
        
        private string numberField;
        
        private string auditflagField;
        
        private string auditseqField;
        
        private string auditedField;
        
        private string operat_idField;
        
        private System.DateTime sysdateField;
        
        private bool sysdateFieldSpecified;
        
        private string entity_idField;
        
        private string inactiveField;
        
        private string source_idField;
        
        private string source_tyField;
        
        private string master_idField;
        
        private string master_tyField;
        
        private string pds_idField;
        
        private string verifiedField;
        
        private string notesField;
        
        private int pref_contactField;
        
        private string entity_tyField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string identity {
            get {
                return this.identityField;
            }
            set {
                this.identityField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string prac_id {
            get {
                return this.prac_idField;
            }
            set {
                this.prac_idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string category {
            get {
                return this.categoryField;
            }
            set {
                this.categoryField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string number {
            get {
                return this.numberField;
            }
            set {
                this.numberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string auditflag {
            get {
                return this.auditflagField;
            }
            set {
                this.auditflagField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string auditseq {
            get {
                return this.auditseqField;
            }
            set {
                this.auditseqField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string audited {
            get {
                return this.auditedField;
            }
            set {
                this.auditedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string operat_id {
            get {
                return this.operat_idField;
            }
            set {
                this.operat_idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public System.DateTime sysdate {
            get {
                return this.sysdateField;
            }
            set {
                this.sysdateField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool sysdateSpecified {
            get {
                return this.sysdateFieldSpecified;
            }
            set {
                this.sysdateFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string entity_id {
            get {
                return this.entity_idField;
            }
            set {
                this.entity_idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string inactive {
            get {
                return this.inactiveField;
            }
            set {
                this.inactiveField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string source_id {
            get {
                return this.source_idField;
            }
            set {
                this.source_idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string source_ty {
            get {
                return this.source_tyField;
            }
            set {
                this.source_tyField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string master_id {
            get {
                return this.master_idField;
            }
            set {
                this.master_idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string master_ty {
            get {
                return this.master_tyField;
            }
            set {
                this.master_tyField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string pds_id {
            get {
                return this.pds_idField;
            }
            set {
                this.pds_idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string verified {
            get {
                return this.verifiedField;
            }
            set {
                this.verifiedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string notes {
            get {
                return this.notesField;
            }
            set {
                this.notesField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int pref_contact {
            get {
                return this.pref_contactField;
            }
            set {
                this.pref_contactField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string entity_ty {
            get {
                return this.entity_tyField;
            }
            set {
                this.entity_tyField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class readDemographicsResponseReferences {
        
        private readDemographicsResponseReferencesPractice practiceField;
        
        private readDemographicsResponseReferencesUser userField;
        
        private readDemographicsResponseReferencesStaff[] staffField;
        
        private readDemographicsResponseReferencesOrganisati organisatiField;

        public readDemographicsResponseReferencesPractice practice {
            get {
                return this.practiceField;
            }
            set {
                this.practiceField = value;
            }
        }

        public readDemographicsResponseReferencesUser user {
            get {
                return this.userField;
            }
            set {
                this.userField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("staff")]
        public readDemographicsResponseReferencesStaff[] staff {
            get {
                return this.staffField;
            }
            set {
                this.staffField = value;
            }
        }
        
        public readDemographicsResponseReferencesOrganisati organisati {
            get {
                return this.organisatiField;
            }
            set {
                this.organisatiField = value;
            }
        }
    }
}
