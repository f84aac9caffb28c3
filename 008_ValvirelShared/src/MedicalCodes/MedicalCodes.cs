namespace valviRel.Shared.MedicalCodes
{
  /// <summary>
  /// Members number from 0, so default(Hierarchy) is ObservableEntity, not Unknown. A value that is
  /// never set reads as ObservableEntity.
  /// </summary>
  public enum Hierarchy
  {
    ObservableEntity,
    Unknown
  }

  /// <summary>
  /// Every value in these classes is a const, which C# copies into each calling assembly at compile
  /// time. After changing an ID here, rebuild every consumer, or it keeps using the old string.
  /// </summary>
  public static class FloreyConceptIds
  {
    /// <summary>
    /// These are SNOMED CT identifiers. By that standard the last digit is a Verhoeff check digit
    /// and the two before it are the partition. For example, "195967001" is partition 00 with check
    /// digit 1. A single mistyped digit or two swapped neighbouring digits gives an invalid ID
    /// rather than a different concept.
    /// </summary>
    public const string Asthma_RCP = "195967001";
    public const string Asthma_ACT_ScoreAdult = "443117005";
    /// <summary>
    /// Longer IDs put a seven-digit namespace before the partition. "905301000000103" splits into
    /// item 90530, namespace 1000000, partition 10 and check digit 3.
    /// </summary>
    public const string Asthma_ACT_ScoreChild = "905301000000103";
    public const string HistoryOfAsthma = "161527007";
    public const string AsthmaExacerbations = "366874008";
    public const string AsthmaSelfManagementPlanReview = "810901000000102";

    /// <summary>
    /// Each of the three symptom questions below has four answers, from never to most days or
    /// nights. Every answer is its own concept, and no answer can be derived from another.
    /// </summary>
    public const string AsthmaNeverCausesDaytimeSymptoms = "370208006";
    public const string AsthmaCausesDaytimeSymptomsMonth = "370202007";
    public const string AsthmaCausesDaytimeSymptomsWeek = "370203002";
    public const string AsthmaCausesDaytimeSymptomsMostDays = "370204008";

    public const string AsthmaNeverCausesNightSymptoms = "170635006";
    public const string AsthmaCausesNightSymptomsMonth = "370205009";
    public const string AsthmaCausesNightSymptomsWeek = "771901000000100";
    public const string AsthmaCausesNightSymptomsMostNights = "771941000000102";

    public const string AsthmaNeverCausesActivitySymptoms = "170638008";
    public const string AsthmaCausesActivitySymptomsMonth = "771981000000105";
    public const string AsthmaCausesActivitySymptomsWeek = "772011000000107";
    public const string AsthmaCausesActivitySymptomsMostDays = "772051000000106";

    public const string COPDTextSent = "1066281000000104";

    /// <summary>
    /// The grade exists only in the member name. The IDs are not consecutive (…120009, …123006), so
    /// map each grade to its code explicitly.
    /// </summary>
    public const string MRCBreathless1 = "391120009";
    public const string MRCBreathless2 = "391123006";
    public const string MRCBreathless3 = "391124000";
    public const string MRCBreathless4 = "391125004";
    public const string MRCBreathless5 = "391126003";

    public const string CopdExacerbations = "723245007";
    public const string CopdAssessmentTestScore = "446660005";
    public const string HealthCheckInvitation = "980641000000103";

    /// <summary>
    /// Weight and height each have two concepts here (BodyWeight/OEWeight and
    /// StandingHeight/OEHeight). They are different strings, and one never matches the other.
    /// </summary>
    public const string BodyWeight = "27113001";
    public const string StandingHeight = "248333004";
    public const string OEWeight = "162763007";
    public const string OEHeight = "162755006";
    public const string Bmi = "60621009";
    /// <summary>
    /// Clinic, average and self-reported blood pressure readings use separate concepts (Systolic,
    /// AverageSystolic, SystolicSelfReported), and the diastolic readings do the same.
    /// </summary>
    public const string Systolic = "72313002";
    public const string Diastolic = "1091811000000102";
    public const string AverageSystolic = "413606001";
    public const string AverageDiastolic = "413605002";
    public const string BloodPressureRecordedAtHome = "413153004";
    public const string CoreBodyTemperatureMeasuredAtTympanicMembrane = "415974002";
    public const string BaselineOxygenSaturationAtPeriphery = "927981000000106";
    public const string HeartRateMeasuredAtSystemicArtery = "78564009";

    /// <summary>
    /// Four activity levels, from least to most active, each a separate concept.
    /// </summary>
    public const string ActivityIndexInactive = "366121000000108";
    public const string ActivityIndexModeratelyInactive = "366171000000107";
    public const string ActivityIndexModeratelyActive = "366211000000105";
    public const string ActivityIndexActive = "366241000000106";

    public const string SystolicSelfReported = "1162737008";
    public const string DiastolicSelfReported = "1162735000";

    public const string SeasonalFluDeclined = "822931000000100";

    public const string AuditCScore = "763256006";
    public const string NonDrinker = "105542008";

    public const string Smoking = "365981007";
    public const string SmokingInvitation = "310429001";
    public const string CurrentSmokerAnnualReview = "505651000000103";
    public const string ExSmokerAnnualReview = "505761000000105";
    public const string NonSmokerAnnualReview = "505681000000109";
    public const string NoSmokersInHousehold = "315213009";
    public const string SmokerInHousehold = "43381005";
    /// <summary>
    /// Current and ex-smoker intensities mirror each other in five steps, from trivial to very
    /// heavy. CurrentSmoker, ExSmoker and NeverSmoked are the unqualified statuses.
    /// </summary>
    public const string CurrentSmoker = "77176002";
    public const string ExSmoker = "8517006";
    public const string NeverSmoked = "266919005";
    public const string SmokingCessationAdvice = "225323000";
    public const string TrivialSmoker = "266920004";
    public const string LightSmoker = "160603005";
    public const string ModerateSmoker = "160604004";
    public const string HeavySmoker = "160605003";
    public const string VeryHeavySmoker = "160606002";
    public const string ExTrivialSmoker = "266921000";
    public const string ExLightSmoker = "266922007";
    public const string ExModerateSmoker = "266923002";
    public const string ExHeavySmoker = "266924008";
    public const string ExVeryHeavySmoker = "266925009";
    public const string WantsToStop = "203191000000107";
    public const string DoesNotWantToStop = "394873005";
    public const string LongActingContraceptiveAdvice = "376561000000100";

    /// <summary>
    /// Ethnicity codes are split by nation, but the grid is not complete. Scotland has a single
    /// MixedScotland where the other nations have four mixed codes, WhiteBritish carries no nation
    /// suffix, and Northern Ireland has no white-Irish or white-other code. Suffixes are spelled
    /// both WalesEngland and EnglandWales, so a member name cannot be built from group plus nation.
    /// </summary>
    public const string AsianIndianWalesEngland = "976791000000107";
    public const string AsianIndianNorthernIreland = "977591000000103";
    public const string AsianIndianScotland = "978111000000100";
    public const string AsianPakistaniWalesEngland = "976811000000108";
    public const string AsianPakistaniNorthernIreland = "977711000000100";
    public const string AsianPakistaniScotland = "978071000000106";
    public const string AsianBangladeshiWalesEngland = "976831000000100";
    public const string AsianBangladeshiNorthernIreland = "977731000000108";
    public const string AsianBangladeshiScotland = "978171000000105";
    public const string AsianChineseWalesEngland = "976851000000107";
    public const string AsianChineseNorthernIreland = "977751000000101";
    public const string AsianChineseScotland = "978191000000109";
    public const string AsianOtherWalesEngland = "976871000000103";
    public const string AsianOtherNorthernIreland = "977771000000105";
    public const string AsianOtherScotland = "978211000000108";
    public const string BlackAfricanWalesEngland = "976891000000104";
    public const string BlackAfricanNorthernIreland = "977791000000109";
    public const string BlackAfricanScotland = "978231000000100";
    public const string BlackCaribbeanWalesEngland = "976911000000101";
    public const string BlackCaribbeanNorthernIreland = "977811000000105";
    public const string BlackCaribbeanScotland = "978271000000103";
    public const string BlackOtherWalesEngland = "976931000000109";
    public const string BlackOtherNorthernIreland = "977831000000102";
    public const string BlackOtherScotland = "978361000000101";
    public const string MixedWhiteBlackCaribbeanWalesEngland = "976711000000103";
    public const string MixedWhiteBlackCaribbeanNorthernIreland = "977391000000108";
    public const string MixedWhiteBlackAfricanWalesEngland = "976731000000106";
    public const string MixedWhiteBlackAfricanNorthernIreland = "977411000000108";
    public const string MixedWhiteAsianWalesEngland = "976751000000104";
    public const string MixedWhiteAsianNorthernIreland = "977431000000100";
    public const string MixedOtherWalesEngland = "976771000000108";
    public const string MixedOtherNorthernIreland = "977551000000106";
    public const string MixedScotland = "978051000000102";
    public const string WhiteBritish = "976631000000101";
    public const string WhiteNorthernIreland = "977351000000100";
    public const string WhiteScotland = "977911000000103";
    public const string WhiteIrishEnglandWales = "976651000000108";
    public const string WhiteIrishScotland = "977951000000104";
    public const string WhiteGypsyTravellerEnglandWales = "976671000000104";
    public const string WhiteGypsyTravellerScotland = "977971000000108";
    public const string WhiteGypsyTravellerNorthernIreland = "977371000000109";
    public const string WhiteOtherEnglandWales = "976691000000100";
    public const string WhiteOtherScotland = "978031000000109";
    public const string ArabWalesEngland = "976951000000102";
    public const string ArabNorthernIreland = "977851000000109";
    public const string ArabScotland = "978381000000105";
    public const string OtherWalesEngland = "976971000000106";
    public const string OtherNorthernIreland = "977871000000100";
    public const string OtherScotland = "978401000000105";
    public const string PreferNotToGiveEthnicity = "763726001";

    public const string DiabetesInvitation = "705072004";

    public const string DepressionPhq9 = "720433000";
    public const string AnxietyGad7 = "445455005";

    public const string Chemotherapy = "367336001";
    public const string Radiotherapy = "108290001";
    public const string Immunotherapy = "76334006";
    public const string HormoneTherapy = "169413002";

    /// <summary>
    /// Each medication-review answer is a standalone finding. This class has no matching negative
    /// concept for any of them.
    /// </summary>
    public const string WhoAdhdSelfReportScale = "769390009";
    public const string UnderstoodMedicationReasoning = "408363009";
    public const string NoSideEffects = "408356009";
    public const string TakenAsPrescribed = "408373006";

    public const string MusculoskeletalTotalScore = "1036651000000102";
  }

  /// <summary>
  /// These codes differ from FloreyConceptIds.HeartRateMeasuredAtSystemicArtery and
  /// BaselineOxygenSaturationAtPeriphery. A reading stored under one will not match the other.
  /// </summary>
  public static class ObservationEntityCodes
  {
    public const string PeakExpiratoryFlowRate = "18491006";
    public const string RespiratoryRate = "86290005";
    public const string CapillaryRefillTime = "15527001";
    public const string OxygenSaturation = "431314004";
    public const string HeartRate = "364075005";
  }

  public static class AltatecCodes
  {
    public const string SMSSentToRelativeOrCarer = "2018551000006104";
    //   ^ Text messaging sent to relative or carer(procedure)

    public const string SubjectAccessRequestCompleted = "1927871000006108";

    /// <summary>
    /// Temporarily adding this code in order to be able to identify email invitations that are sent for the frailty screening (which is piped through the two week wait service)
    /// </summary>
    public const string FrailtyScreeningOffered = "1970351000006108";
  }

  /// <summary>
  /// Each product below has a base code, pack-size codes (_n_DOSE) and _VMP/_VMPP codes. They share
  /// no common prefix, so matching the base code alone will not match its pack or _VMP codes.
  /// </summary>
  public static class COVIDVaccineRecallConceptIds
  {
    /*KNOWN TESTS*/
    public const string Test = "41231234000004321";
    public const string SmsInviteSent = "1240781000000106";
    public const string VaccineDeclined = "1324721000000108";

    /*ENTITIES*/

    /*PFIZER with 975ug/ml only available for Autumn BA.4/5*/
    public const string PFIZER = "39115611000001103";
    public const string PFIZER_5_DOSE = "39115711000001107";
    public const string PFIZER_975_DOSE = "39214511000001101";
    public const string PFIZER_VMP = "39116111000001100";
    public const string PFIZER_VMPP_5_DOSE = "39115311000001108";
    public const string PFIZER_VMPP_975_DOSE = "39214411000001100";

    public const string PFIZER_PAEDIATRIC = "40384611000001108";
    public const string PFIZER_PAEDIATRIC_10_DOSE = "40384711000001104";
    public const string PFIZER_PAEDIATRIC_VMP = "40389011000001100";
    public const string PFIZER_PAEDIATRIC_VMPP_10_DOSE = "40384411000001105";

    public const string PFIZER_OMNICRON = "40851611000001102";
    public const string PFIZER_OMNICRON_6_DOSE = "40851711000001106";
    public const string PFIZER_OMNICRON_60_DOSE = "40851811000001103";
    public const string PFIZER_OMNICRON_VMP = "40859611000001101";
    public const string PFIZER_OMNICRON_VMPP_6_DOSE = "40851411000001100";
    public const string PFIZER_OMNICRON_VMPP_60_DOSE = "40851511000001101";

    public const string PFIZER_READYTOUSE = "40556911000001102";
    public const string PFIZER_READYTOUSE_6_DOSE = "40557011000001103";
    public const string PFIZER_READYTOUSE_60_DOSE = "40557111000001102";
    public const string PFIZER_READYTOUSE_VMP = "40557211000001108";
    public const string PFIZER_READYTOUSE_VMPP_6_DOSE = "40556711000001104";
    public const string PFIZER_READYTOUSE_VMPP_60_DOSE = "40556811000001107";

    /* AXSM PFIZER - for dose ready codes decided not to specify - 0.048mg/mL */
    public const string PFIZER_OMICRON_XBB15 = "42020711000001107";

    /// <summary>
    /// Further child codes appear at PFIZER_LP81_CHILD and PFIZER_CHILDREN_6_MONTHS, away from the
    /// PFIZER_PAEDIATRIC group.
    /// </summary>
    public const string PFIZER_OMICRON_XBB15_CHILD = "42098011000001100";
    public const string PFIZER_OMICRON_XBB15_YOUNG_CHILD = "42098911000001101";

    /* LP 8.1 */
    public const string PFIZER_LP81_CHILD = "45353111000001100";

    /* KP2 */
    public const string PFIZER_KP2 = "44145611000001106";

    //Pfizer BA.4/5
    //This concept ID could not be "BA.4/5" due to the SNOMED style forward slash (/)
    public const string PFIZER_OMNICRON_BA_4_5 = "41239511000001102";

    /*ASTRAZENECA*/
    public const string AZ = "39114911000001105";
    public const string AZ_8_DOSE = "39115011000001105";
    public const string AZ_10_DOSE = "39115111000001106";
    public const string AZ_80_DOSE = "39301211000001105";
    public const string AZ_100_DOSE = "39301311000001102";
    public const string AZ_VMP = "39116211000001106";
    public const string AZ_VMPP_10_DOSE = "39114811000001100";
    public const string AZ_VMPP_100_DOSE = "39301111000001104";
    public const string AZ_VMPP_8_DOSE = "39114711000001108";
    public const string AZ_VMPP_80_DOSE = "39301011000001100";

    public const string AZD2816 = "40402411000001109";
    public const string AZD2816_10_DOSE = "40402911000001101";
    public const string AZD2816_VMP = "40411511000001102";
    public const string AZD2816_VMPP_10_DOSE = "40402311000001102";

    /*MODERNA*/
    public const string MODERNA = "39326911000001101";
    public const string MODERNA_10_DOSE = "39375411000001104";
    public const string MODERNA_100_DOSE = "39327011000001102";
    public const string MODERNA_VMP = "39326811000001106";
    public const string MODERNA_VMPP_10_DOSE = "39375311000001106";
    public const string MODERNA_VMPP_100_DOSE = "39326611000001107";

    public const string MODERNA_OMNICRON = "40801911000001102";
    public const string MODERNA_OMNICRON_2_5_DOSE = "40803811000001106";
    public const string MODERNA_OMNICRON_5_DOSE = "40804011000001103";
    public const string MODERNA_OMNICRON_25_DOSE = "40804311000001100";
    public const string MODERNA_OMNICRON_50_DOSE = "40804411000001107";
    public const string MODERNA_OMNICRON_VMP = "40813111000001102";
    public const string MODERNA_OMNICRON_VMPP_2_5_DOSE = "40801611000001108";
    public const string MODERNA_OMNICRON_VMPP_5_DOSE = "40803411000001109";
    public const string MODERNA_OMNICRON_VMPP_25_DOSE = "40801811000001107";
    public const string MODERNA_OMNICRON_VMPP_50_DOSE = "40803511000001108";

    public const string MODERNA_M_RNA = "40520411000001107";
    public const string MODERNA_M_RNA_2_DOSE = "40520511000001106";
    public const string MODERNA_M_RNA_VMP = "40520611000001105";
    public const string MODERNA_M_RNA_VMPP_2_DOSE = "40520311000001100";

    /* AXSM MODERNA - sized to cover both cost/dose - mRNA 1 dose code already available in Patient Centric */
    public const string MODERNA_BA_4 = "41343811000001106";

    public const string MODERNA_M_RNA_1273_214 = "40658111000001109";

    /* KP2 */
    public const string MODERNA_M_RNA_1283 = "44145711000001103";

    /* AXSM MODERNA - sized to get all doses and costs */
    public const string MODERNA_XBB = "42023311000001102";

    /*Janssen*/
    public const string JANSSEN = "39230211000001104";
    public const string JANSSEN_5_DOSE = "39230311000001107";
    public const string JANSSEN_50_DOSE = "39230411000001100";
    public const string JANSSEN_VMP = "39233911000001100";
    public const string JANSSEN_VMPP_5_DOSE = "39230011000001109";
    public const string JANSSEN_VMPP_50_DOSE = "39230111000001105";

    /*Medicago*/
    public const string MEDICAGO = "39826711000001101";
    public const string MEDICAGO_10_DOSE = "39826911000001104";
    public const string MEDICAGO_100_DOSE = "39827011000001100";
    public const string MEDICAGO_VMP = "39828011000001104";
    public const string MEDICAGO_VMPP_10_DOSE = "39826211000001108";
    public const string MEDICAGO_VMPP_100_DOSE = "39826411000001107";

    /*Novavax*/
    public const string NOVAVAX = "39473011000001103";
    public const string NOVAVAX_10_DOSE = "39473111000001102";
    public const string NOVAVAX_100_DOSE = "39473211000001108";
    public const string NOVAVAX_VMP = "39330711000001103";
    public const string NOVAVAX_VMPP_10_DOSE = "39472811000001101";
    public const string NOVAVAX_VMPP_100_DOSE = "39472911000001106";

    /*Valneva*/
    public const string VALNEVA = "39373511000001104";
    public const string VALNEVA_10_DOSE = "39374411000001100";
    public const string VALNEVA_100_DOSE = "39374711000001106";
    public const string VALNEVA_VMP = "39375211000001103";
    public const string VALNEVA_VMPP_10_DOSE = "39373011000001107";
    public const string VALNEVA_VMPP_100_DOSE = "39373111000001108";

    /*Sinopharm*/
    public const string SINOPHARM = "40331611000001100";
    public const string SINOPHARM_1_DOSE = "40331711000001109";
    public const string SINOPHARM_VMP = "40335611000001102";
    public const string SINOPHARM_VMPP_1_DOSE = "40331511000001104";

    /*Covishield*/
    public const string COVISHIELD = "40348011000001102";
    public const string COVISHIELD_2_DOSE = "40348211000001107";
    public const string COVISHIELD_5_DOSE = "40348311000001104";
    public const string COVISHIELD_10_DOSE = "40348511000001105";
    public const string COVISHIELD_20_DOSE = "40348611000001109";
    public const string COVISHIELD_VMP = "40366311000001107";
    public const string COVISHIELD_VMPP_2_DOSE = "40347611000001105";
    public const string COVISHIELD_VMPP_5_DOSE = "40347711000001101";
    public const string COVISHIELD_VMPP_10_DOSE = "40347811000001109";
    public const string COVISHIELD_VMPP_20_DOSE = "40347911000001104";

    /*Coronavac*/
    public const string CORONAVAC = "40306411000001101";
    public const string CORONAVAC_1_DOSE = "40306511000001102";
    public const string CORONAVAC_VMP = "40329811000001103";
    public const string CORONAVAC_VMPP_1_DOSE = "40306211000001100";

    /*Covaxin*/
    public const string COVAXIN = "40332311000001101";
    public const string COVAXIN_10_DOSE = "40332411000001108";
    public const string COVAXIN_20_DOSE = "40332511000001107";
    public const string COVAXIN_VMP = "40335311000001107";
    public const string COVAXIN_VMPP_10_DOSE = "40332111000001103";
    public const string COVAXIN_VMPP_20_DOSE = "40332211000001109";

    /*Covovax*/
    public const string COVOVAX = "40483111000001109";

    /*Sputnik*/
    public const string SPUTNIK = "40387411000001100";
    public const string SPUTNIK_5_DOSE = "40387511000001101";
    public const string SPUTNIK_VMP = "40388611000001103";
    public const string SPUTNIK_VMPP_5_DOSE = "40387311000001107";

    public const string SPUTNIK_2 = "40387711000001106";
    /// <summary>
    /// Underscores separate both product suffixes and pack sizes. SPUTNIK_2_5_DOSE is product
    /// SPUTNIK_2 in a 5-dose pack, as SPUTNIK_2_VMPP_5_DOSE shows, so a pack size cannot be parsed
    /// from a member name.
    /// </summary>
    public const string SPUTNIK_2_5_DOSE = "40387811000001103";
    public const string SPUTNIK_2_VMP = "40388811000001104";
    public const string SPUTNIK_2_VMPP_5_DOSE = "40387611000001102";

    /// <summary>
    /// The two components are separate concepts and have no pack or _VMP variants.
    /// </summary>
    public const string SPUTNIK_V_COMPONENT_I = "40385711000001100";
    public const string SPUTNIK_V_COMPONENT_II = "40387111000001105";

    /*Sanofi*/
    public const string SANOFI = "40872011000001104";
    public const string SANOFI_10_DOSE = "40872111000001103";
    public const string SANOFI_VMP = "40872511000001107";
    public const string SANOFI_VMPP_10_DOSE = "40871911000001106";

    /* AXSM specific - sized to differentiate D614G and B.1.351  */
    public const string SANOFI_D614 = "40506311000001105";
    public const string SANOFI_D614_B_1_351 = "40872311000001101";

    /*Convidecia*/
    public const string CONVIDECIA = "40712911000001109";
    public const string CONVIDECIA_VMP = "40713711000001104";
    public const string CONVIDECIA_1_DOSE = "40713011000001101";
    public const string CONVIDECIA_VMPP_1_DOSE = "40712711000001107";

    public const string PFIZER_CHILDREN_6_MONTHS = "41178911000001101";

    public const string SPIKEVAX_JN_1 = "42985911000001104";
    public const string CONFIRNATY_JN_1 = "43111411000001101";
    public const string CONFIRNATY_JN_1_CHILDREN_5_11_YEARS = "43112711000001100";
    public const string CONFIRNATY_JN_1_CHILDREN_6_MONTHS_4_YEARS = "43113211000001101";

    /*OBSERVATIONS*/
    public const string FIRST_DOSE = "1324681000000101";
    public const string SECOND_DOSE = "1324691000000104";

    /// <summary>
    /// Dose-number concepts come in two families, these mRNA ones and FIRST_DOSE/SECOND_DOSE above.
    /// The two families use different strings for the same dose number.
    /// </summary>
    public const string FIRST_MRNA_DOSE = "1144997007";
    public const string SECOND_MRNA_DOSE = "1144998002";
    public const string MRA_DOSE = "1119350007";

    public const string BODY_SITE = "1127941000000100";
    public const string CONSENT_GIVEN = "310375005";

    /// <summary>
    /// Not-given and declined are kept apart for each dose. NOT_GIVEN_CONTRAINDICATED,
    /// NOT_GIVEN_UNWELL and NOT_GIVEN_OTHER carry no dose number.
    /// </summary>
    public const string FIRST_NOT_GIVEN = "1324781000000109";
    public const string SECOND_NOT_GIVEN = "1324791000000106";
    public const string FIRST_DECLINED = "1324741000000101";
    public const string SECOND_DECLINED = "1324751000000103";
    public const string NOT_GIVEN_CONTRAINDICATED = "1324761000000100";

    public const string NOT_GIVEN_UNWELL = "213257006";
    public const string NOT_GIVEN_OTHER = "1324731000000105";

    public const string BodySiteLeftArm = "368208006";
    public const string BodySiteRightArm = "368209003";
    public const string BodySiteRightThigh = "11207009";
    public const string BodySiteLeftThigh = "61396006";

    /// <summary>
    /// Only the GP and care-home settings have a code here.
    /// </summary>
    public const string CareSettingGp = "788007007";
    public const string CareSettingCareHome = "700221004";
  }

  public static class COVIDVaccineReactionConceptIds
  {
    /*LOCAL REACTIONS*/
    public const string InjectionSitePain = "95388000";
    public const string InjectionSiteErythema = "860897009";
    public const string InjectionSiteItching = "846686009";
    public const string Bleeding = "131148009";
    public const string InjectionSiteUrticaria = "95394008";

    /*SYSTEMIC REACTIONS*/
    public const string AllergicReactionCausedByVaccineProduct = "15920121000119103";
    //  ^ Permits clinical documentation when an allergy is identified to a specific Covid 19 vaccine product
    // ^ Allergic reaction caused by vaccine product (finding)
    public const string AnaphylaxisCausedBySubstance = "417516000";
    // ^ Anaphylaxis caused by substance (disorder)
    public const string VaccinationSiteSwelling = "863910007";
    // ^ Vaccination site swelling (finding)
    public const string InjectionSitePruritus = "863894003";
    // ^ Injection site pruritus (disorder)
    public const string Vomiting = "422400008"; // ^ Vomiting (finding)
    public const string Bronchospasm = "4386001"; // ^ Bronchospasm (finding)
    public const string Erythema = "247441003"; // ^ Erythema (morphologic abnormality)
    public const string Seizure = "91175000"; // ^ Seizure (finding)
    public const string Syncope = "271594007"; // ^ Syncope (finding)
    public const string Dizziness = "404640003"; // ^ Dizziness (finding)
    public const string Headache = "25064002"; // ^ Headache (finding)
    public const string Nausea = "422587007"; // ^ Nausea (finding)
    public const string TongueSwelling = "421262002"; // ^ Swelling of tongue (disorder)
    public const string LipSwelling = "699376002"; // ^ Swollen lip (finding)
    public const string FacialSwelling = "278528006"; // ^ Swollen face (finding)
    public const string Weal = "247472004"; // ^Wheal (morphologic abnormality)
    public const string AdverseReactionToSARSCoV2 = "1324661000000105"; // ^ Suspected adverse reaction to SARS-CoV-2 mRNA (nucleoside modified) vaccine (procedure)
    public const string BlurredVision = "240091000000105"; // Blurred vision (finding)
    public const string Collapse = "271787007"; // ^ Collapse (finding)
    public const string Diarrhoea = "62315008"; // ^ Diarrhea (finding)
    public const string Dyspnoea = "267036007"; // ^ Dyspnea (finding)
    public const string Fever = "386661006"; // ^ Fever (finding)
    public const string FlushedComplexion = "248213001"; // ^ Flushed complexion (finding)
    public const string Haemoptysis = "66857006"; //  ^ Haemoptysis (finding)
    public const string MusclePain = "68962001"; // ^ Muscle pain (finding)
    public const string Palpitations = "80313002"; // ^ Palpitations (finding)
    public const string RespiratoryDistress = "271825005"; // ^ Respiratory distress (finding)
    public const string Shock = "27942005"; // ^ Shock (disorder)
    public const string Sneezing = "76067001"; // ^ Sneezing (finding)
    public const string TightChest = "23924001"; // ^ Tight chest (finding)
    public const string Tremor = "26079004"; // ^ Tremor (finding)
    public const string AcuteVomiting = "23971007"; // ^ Acute vomiting (finding)
    public const string AllergyToVaccine = "1324711000000102"; // ^ suspected allergy to covid-19 vaccine (situation)
    public const string Chill = "43724002"; // ^ Chill (finding)
    public const string UpperRTI = "1240541000000107"; // ^ Acute upper respiratory tract infection (disorder)
    public const string AcuteCovid19 = "1325171000000109"; // ^ Acute covid-19 (disorder)
    public const string AcuteBronchitis = "138389411000119105"; // ^ Acute bronchitis (disorder)
    public const string AcuteHypoxemic = "870590002"; // ^ Acute hypoxemic respiratory failure in Covid-19 (disorder)
    public const string AcuteKidneyInjury = "870589006"; // ^ Acute kidney injury in Covid-19 (disorder)
    public const string AcuteRespiratoryDistress = "674814021000119106"; // ^ Acute respiratory failure with hypoxia (disorder)
    public const string Asthenia = "13791008"; // ^ Asthenia (finding)
    public const string AsymptomaticCovid19 = "189486241000119100"; // ^ Asymptomatic COVID-19 (finding)
    public const string IncreasedRiskExposureCovid19 = "870577009"; // ^ Increased risk of exposure to Covid-19 (finding)
    public const string Anosmia = "272028008"; // ^ Anosmia (finding)
    public const string Covid19 = "840539006"; // ^ Disease caused by severe acute respiratory syndrome coronavirus 2 (disorder)
    public const string Covid19ConfirmedLab = "1300721000000109"; // ^ Confirmed Covid-19 infection (by laboratory testing) (finding)
    public const string Covid19ConfirmedClinical = "1300731000000106"; // ^ Confirmed Covid-19 infection (based on clinical diagnostic criteria) (finding)
    public const string Cardiomyopathy = "119731000146105"; // ^ Cardiomyopathy following Covid-19 (disorder)
    public const string Conjunctivitis = "9826008"; // ^ Conjunctivitis (disorder)
    public const string ConjunctivitisDueToCovid19 = "119741000146102"; // ^ Conjunctivitis due to Covid-19 (disorder)
    public const string DecreasedTaste = "697990000";
    // ^ Reduced sense of taste (finding)
    public const string DidNotAttend = "1240631000000102";
    // ^ Did not attend covid-19 vaccination (situation)
    public const string DidNotAttendDose1 = "1324831000000104"; // ^ Did not attend Covid-19 vaccination - 1st dose (situation)
    /// <summary>
    /// DidNotAttend above carries no dose number. A dose-independent check has to cover it as well
    /// as the two per-dose codes.
    /// </summary>
    public const string DidNotAttendDose2 = "1324841000000108"; // ^ Did not attend Covid-19 vaccination - 2nd dose (situation)
    public const string DifficultyTalking = "286378009"; // ^ Difficulty talking (finding)
    public const string NoImmunity = "1321701000000102"; // ^ no covid-19 vaccination response (situation)
    public const string DryCough = "11833005"; // ^ Dry cough (finding)
    /// <summary>
    /// The "…ByCovid19" codes are distinct from the plain symptom codes, for example FeverByCovid19
    /// versus Fever.
    /// </summary>
    public const string DyspnoeaByCovid19 = "119981000146107"; // ^ Dyspnoea due to Covid-19 (disorder)
    public const string Encephalopathy = "1240561000000108"; // ^ Acute post Covid-19 vaccination encephalopathy (finding)
    public const string Fatigue = "84229001"; // ^ Fatigue (finding)
    public const string FeverByCovid19 = "119751000146104"; // ^ Fever due to Covid-19 (disorder)
    public const string Gastroenteritis = "1240571000000101"; // ^ Acute post Covid-19 vaccination gastroenteritis (finding)
    public const string HighPriority = "1240601000000108"; // ^ Covid-19 vaccination - high priority cohort (finding)
    public const string HighRiskCategory = "1300561000000107"; // ^ At high risk of severe illness from Covid-19 (finding)
    /// <summary>
    /// The longest IDs in this file are 18 digits, as here. That is too large for int (10 digits at
    /// most) but fits in long, whose maximum has 19 digits.
    /// </summary>
    public const string HistoryDisease = "292508471000119105"; // ^ (history of) COVID-19 with complication (situation)
    public const string HospitalizedCovid19 = "1325191000000108";
    public const string HouseholdIsolationNote = "1321091000000106"; // ^ Household isolation note (situation)
    public const string JointPain = "57676002"; // ^ Arthralgia (finding)
    public const string LooksIll = "302772006"; // ^ Looks ill (finding)
    public const string LossAppetite = "79890006"; // ^ Poor appetite (finding)
    public const string LowRiskCategory = "1300591000000101"; // ^ At low risk of severe illness from Covid-19 (finding)
    public const string LowerRespiratoryInfection =
      "880529761000119102"; // ^ Lower respiratory infection caused by severe acute respiratory syndrome coronavirus 2 (disorder)
    public const string Lymphocytopenia =
      "866151004"; // ^ Lymphocytopenia (disorder) - clinical diagnosis observed in some Covid-19 patient
    /// <summary>
    /// The low, moderate and high risk categories are three separate concepts. HighPriority is a
    /// cohort code and is not one of these levels.
    /// </summary>
    public const string ModerateRiskCategory = "1300571000000100"; // ^ At moderate risk of severe illness from Covid-19 (finding)
    public const string Myocarditis = "1240531000000103"; // ^ Acute post Covid-19 vaccination myocarditis (finding)
    public const string NasalCongestion = "68235000"; // ^ Nasal congestion (finding)
    public const string Nasophatyngitis = "51476001"; // ^ Nasopharyngitis (disorder)
    public const string OngoingCovid19 = "1325181000000106"; // ^ Ongoing covid-19 (disorder)
    public const string Otalgia = "16001004"; // ^ Earache (finding)
    public const string Otitis = "1240521000000100"; // ^ Acute post Covid-19 vaccination otitis (finding)
    public const string PainThroar = "162397003"; // ^ Pain in throat (finding)
    public const string ParentalConcern = "401141001"; // ^ Parental concern about disease (finding)
    public const string PatientImmunocompromised = "370388006"; // ^ Immunocompromised (finding)
    public const string Pharyngitis = "405737000"; // ^ Pharyngitis (disorder)
    public const string Pneumonia = "233604007"; // ^ Pneumonia (disorder)
    public const string PneumoniaCovid19 = "882784691000119100"; // ^ Pneumonia due to severe acute respiratory syndrome coronavirus 2 (disorder)
    public const string PostCovid19Syndrome =
      "1325161000000102"; //  ^ Post COVID-19 syndrome (situation) - used for 'Long COVID' symptoms that continue through time
    public const string Pregnant = "77386006"; // ^ Pregnant (finding)
    public const string ProductiveCough = "28743005"; // ^ Productive cough (finding)
    public const string RecentTravel = "506931000000109"; // ^ Recently traveled (finding)
    public const string Regurgitation = "78104003"; // ^ Regurgitation (finding)
    public const string Rhabdomyolysis = "870591003"; // ^ Rhabdomyolysis in Covid-19 (disorder)

    /*SARS-CoV-2 antibodies*/
    public const string IgADetectionEquivocal = "1321771000000105"; // Severe acute respiratory syndrome coronavirus 2 IgA detected equivocal (finding)
    public const string IgADetectionIndeterminate = "1322841000000103"; // Severe acute respiratory syndrome coronavirus 2 IgA detected indeterminate (finding)
    public const string IgADetectionNegative = "1321791000000109"; // Severe acute respiratory syndrome coronavirus 2 IgA detected negative (finding)
    public const string IgADetectionPositive = "1321761000000103"; // Severe acute respiratory syndrome coronavirus 2 IgA detected (finding)
    public const string IgADetectionUnknown = "1321781000000107"; // Severe acute respiratory syndrome coronavirus 2 IgA detectable (finding)
    /// <summary>
    /// The suffixes 2 and 3 mark further concepts, not aliases. Each value differs from the
    /// unsuffixed member with the same outcome name.
    /// </summary>
    public const string IgADetectionEquivocal2 = "1321591000000103"; // ^ SARS-CoV-2 IgA detection equivocal (finding)
    public const string IgADetectionIndeterminate2 = "1322831000000107"; // ^ SARS-CoV-2 IgA detection indeterminate (finding)
    public const string IgADetectionNegative2 = "1321571000000102"; // ^ SARS-CoV-2 IgA detection negative (finding)
    public const string IgADetectionPositive2 = "1321541000000108"; // ^ SARS-CoV-2 IgA detection positive (finding)
    public const string IgADetectionUnknown2 = "1321641000000107"; // ^ SARS-CoV-2 IgA detection unknown (finding)
    public const string IgADetectionEquivocal3 = "1321631000000103"; // ^ SARS-CoV-2 IgM detection equivocal (finding)
    public const string IgADetectionIndeterminate3 = "1322851000000100"; // ^ SARS-CoV-2 IgM detection indeterminate (finding)
    public const string IgADetectionNegative3 = "1321561000000109"; // ^ SARS-CoV-2 IgM detection negative (finding)
    public const string IgADetectionPositive3 = "1321551000000106"; //^ SARS-CoV-2 IgM detection positive (finding)

    /*SARS-CoV-2 DETECTION*/
    public const string RnaDetectionEquivocal = "1321681000000104";
    public const string RnaDetectionIndeterminate = "1324871000000102";
    public const string RnaDetectionNegative = "1324581000000102";
    public const string RnaDetectionPositive = "1324601000000106";
    /// <summary>
    /// PositiveAtLimit is a separate concept from RnaDetectionPositive. A check that matches only
    /// one of them misses the other.
    /// </summary>
    public const string RnaDetectionPositiveAtLimit = "1324881000000100";
    public const string RnaDetectionUnknown = "1321691000000102";

    /*ANTIBODIES*/
    public const string AntibodyIndeterminate = "1322901000000109";
    public const string AntibodyNegative = "1322891000000108";
    public const string AntibodyPositive = "1322871000000109";
    public const string AntibodyUnknown = "1322911000000106";

    /*ANTIGENS*/
    public const string AntigenIndeterminate = "1322801000000101";
    public const string AntigenNegative = "1322791000000100";
    public const string AntigenPositive = "1322781000000102";
    public const string AntigenUnknown = "1322821000000105";
    /// <summary>
    /// These are general result codes, distinct from the Rna, Antibody and Antigen result codes
    /// above.
    /// </summary>
    public const string DetectionNegative = "1240591000000102"; // ^ covid-19 result negative (finding)
    public const string DetectionPositive = "1240581000000104"; // ^ covid-19 result positive (finding)
    public const string ImmunityEquivocal = "1321621000000100"; // ^ covid-19 immunity equivocal (finding)
    public const string ImmunityUnknown = "1321651000000105"; // ^ covid-19 immunity unknown (finding)
    public const string Sepsis = "870588003"; // ^ Sepsis in Covid-19 (disorder)
    public const string SepticShock = "76571007"; // ^ Septic shock (disorder)
    public const string SuspectedCovid19 = "840544004"; // ^ Suspected Covid-19 (situation)
    public const string Thrombocytopenia = "866152006"; // ^ Thrombocytopenia (disorder) - clinical diagnosis observed in some Covid-19 patients
    public const string Viraemia = "2528003"; // ^ Viraemia (disorder)
    public const string ViralExanthem = "49882001"; // ^ Viral exanthem (disorder)
    public const string MoistSkin = "16514006"; // ^ Moist skin (finding)
  }

  /// <summary>
  /// Each leaf class pairs a ConceptId with one Term and that term's DescriptionId, so change all
  /// three together. Email and Sms both define CommunicationGiven and CommunicationDeclined, so
  /// qualify them fully.
  /// </summary>
  public static class ConsentSnomedCodes
  {
    public static class Email
    {
      public static class CommunicationDeclined
      {
        /// <summary>
        /// In SNOMED CT a concept ID has partition 00 or 10 just before the check digit (here …104:
        /// partition 10, check 4), while a description ID has 01 or 11 (…0115: 11, then 5;
        /// 3015233016: 01, then 6). Swapping ConceptId and DescriptionId gives an ID of the wrong
        /// kind, never another concept.
        /// </summary>
        public const string ConceptId = "835231000000104";
        /// <summary>
        /// The Term includes the trailing semantic tag "(finding)". An exact text match must
        /// include it.
        /// </summary>
        public const string Term = "Declined consent for communication by email (finding)";
        public const string DescriptionId = "2169361000000115";
      }

      public static class CommunicationGiven
      {
        public const string ConceptId = "705025004";
        public const string Term = "Consent given for communication by email (finding)";
        public const string DescriptionId = "3015233016";
      }
    }

    public static class Sms
    {
      public static class CommunicationDeclined
      {
        public const string ConceptId = "513631000000106";
        public const string Term = "Declined consent for SMS text messaging (finding)";
        public const string DescriptionId = "1142021000000110";
      }

      public static class CommunicationGiven
      {
        public const string ConceptId = "699237001";
        public const string Term = "Consent given for communication by SMS (finding)";
        public const string DescriptionId = "2983142015";
      }

      public static class TestResultsDeclined
      {
        public const string ConceptId = "911401000000108";
        public const string Term = "Declined consent to receive test results by SMS text messaging (finding)";
        public const string DescriptionId = "2342561000000119";
      }

      public static class TestResultsGiven
      {
        public const string ConceptId = "911361000000104";
        public const string Term = "Consent given to receive test results by SMS text messaging (finding)";
        public const string DescriptionId = "2342481000000110";
      }
    }
  }

  /// <summary>
  /// These use the same member names as three in FluVaccineConceptIds but hold different values.
  /// Referring to the wrong class swaps the code with no compile error.
  /// </summary>
  public static class LegacyFluVaccineConceptIds
  {
    public const string InfluenzaFirstSmsSent = "777791000000102"; // ^ Influenza vaccination first text message sent (situation)
    public const string InfluenzaSecondSmsSent = "777831000000109"; // ^ Influenza vaccination second text message sent (situation)
    public const string InfluenzaThirdSmsSent = "777851000000102"; // ^ Influenza vaccination third text message sent (situation)
  }

  public static class FluVaccineConceptIds
  {
    public const string InfluenzaSmsSent = "1484821000000104"; // ^ Influenza vaccination text message sent (situation)
    public const string InfluenzaFirstSmsSent = "1484831000000102"; // ^ Influenza vaccination first text message sent (situation)
    public const string InfluenzaSecondSmsSent = "1484841000000106"; // ^ Influenza vaccination second text message sent (situation)
    public const string InfluenzaThirdSmsSent = "1484851000000109"; // ^ Influenza vaccination third text message sent (situation)
    /// <summary>
    /// InfluenzaInviteEmail and InfluenzaInvitationEmail are different concepts despite the similar
    /// names. Likewise the "SmsSent" codes differ from the "InvitationShortMessage" codes.
    /// </summary>
    public const string InfluenzaInviteEmail = "844941000000103"; // ^ Influenza vaccination e-mail invite (invitational)
    public const string InfluenzaFirstInviteEmail = "844961000000102"; // ^ Influenza vaccination first e-mail invite (invitational)
    public const string InfluenzaSecondInviteEmail = "844981000000106"; // ^ Influenza vaccination second e-mail invite (invitational)
    public const string InfluenzaThirdInviteEmail = "845001000000101"; // ^ Influenza vaccination third e-mail invite (invitational)
    public const string InfluenzaInvitationShortMessage = "1403031000000106"; // ^ Influenza vaccination short message service (SMS) invite (invitational)
    public const string InfluenzaInvitationFirstShortMessage = "1403041000000102"; // ^ Influenza vaccination first short message service (SMS) invite (invitational)
    public const string InfluenzaInvitationSecondShortMessage = "1403051000000104"; // ^ Influenza vaccination second short message service (SMS) invite (invitational)
    public const string InfluenzaInvitationThirdShortMessage = "1403061000000101"; // ^ Influenza vaccination third short message service (SMS) invite (invitational)
    public const string InfluenzaInvitationFirstLetter = "1403071000000108"; // ^ Influenza vaccination first letter invite (invitational)
    public const string InfluenzaInvitationEmail = "1403101000000104";
  }

  public static class ExternalEmailConceptIds
  {
    public const string EmailToOutsideAgency = "408562003"; // ^ Email to other agency (procedure)
    public const string EmailReceivedFromThirdParty = "713776001"; // ^ Email received from third party (finding)
    public const string ReferralToCpcs = "1362511000000107"; // ^ Referral to CPCS (situation)
  }
}
