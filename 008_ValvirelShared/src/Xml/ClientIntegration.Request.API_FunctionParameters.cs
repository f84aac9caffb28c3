namespace valviRel.Shared.Xml
{
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum ClientIntegrationRequestFunctionParametersClinicalEventRecallType
    {
        [System.Xml.Serialization.XmlEnumAttribute(" Movement Out Request")]
        MovementOutRequest,
        
        Asthma,
        [System.Xml.Serialization.XmlEnumAttribute("Avicenna DSC  - Annual Review")]
        AvicennaDSCAnnualReview,
        blood,
        BMP,
        [System.Xml.Serialization.XmlEnumAttribute("BP Check")]
        BPCheck,
        
        [System.Xml.Serialization.XmlEnumAttribute("Breast Screening")]
        BreastScreening,
        Cancer,
        
        [System.Xml.Serialization.XmlEnumAttribute("Cardiac NSF - Primary Care")]
        CardiacNSFPrimaryCare,
        
        [System.Xml.Serialization.XmlEnumAttribute("Cardiac NSF - Rehabilitation")]
        CardiacNSFRehabilitation,
        
        [System.Xml.Serialization.XmlEnumAttribute("Cardiac NSF - Secondary Care")]
        CardiacNSFSecondaryCare,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHD Annual Review,FBC,Ren.FBG,lipids")]
        CHDAnnualReviewFBCRenFBGlipids,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHD Monitoring")]
        CHDMonitoring,
        
        [System.Xml.Serialization.XmlEnumAttribute("Cholesterol Check")]
        CholesterolCheck,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS 2 Year Exam Doctor")]
        CHS2YearExamDoctor,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS 2 Year Exam Health Visitor")]
        CHS2YearExamHealthVisitor,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS 2 Year Exam Health Visitor At Home")]
        CHS2YearExamHealthVisitorAtHome,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS 3.5 Year Exam Doctor")]
        CHS35YearExamDoctor,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS 3.5 Year Exam Health Visitor")]
        CHS35YearExamHealthVisitor,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS 3.5 Year Exam Health Visitor At Home")]
        CHS35YearExamHealthVisitorAtHome,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS 3.5 Year Vision Recall")]
        CHS35YearVisionRecall,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS 6-8 Week Exam Health Visitor")]
        CHS68WeekExamHealthVisitor,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS 6-8 Week Exam Health Visitor At Home")]
        CHS68WeekExamHealthVisitorAtHome,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS 6-9 Month Exam Doctor")]
        CHS69MonthExamDoctor,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS 6-9 Month Exam Health Visitor At Home")]
        CHS69MonthExamHealthVisitorAtHome,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS 6-9 Month Exam Heath Visitor")]
        CHS69MonthExamHeathVisitor,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS Audiology Recall")]
        CHSAudiologyRecall,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS Consultant Paediatrician Recall")]
        CHSConsultantPaediatricianRecall,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS School Doctor Exam")]
        CHSSchoolDoctorExam,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS School Entry Exam")]
        CHSSchoolEntryExam,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS School Nurse Exam")]
        CHSSchoolNurseExam,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS Vision Recall")]
        CHSVisionRecall,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS Year 10 Exam")]
        CHSYear10Exam,
        
        [System.Xml.Serialization.XmlEnumAttribute("CHS Year 7 Exam")]
        CHSYear7Exam,
        CKD,
        Contraception,
        COPD,
        [System.Xml.Serialization.XmlEnumAttribute("Cytology EG")]
        CytologyEG,
        [System.Xml.Serialization.XmlEnumAttribute("Cytology Smear")]
        CytologySmear,
        [System.Xml.Serialization.XmlEnumAttribute("Cytology Smear: Awaiting Result")]
        CytologySmearAwaitingResult,
        [System.Xml.Serialization.XmlEnumAttribute("decapeptyl SR 3m")]
        decapeptylSR3m,
        [System.Xml.Serialization.XmlEnumAttribute("Degarelix 80mg")]
        Degarelix80mg,
        Diabetes,
        [System.Xml.Serialization.XmlEnumAttribute("Diabetes Annual Review")]
        DiabetesAnnualReview,
        [System.Xml.Serialization.XmlEnumAttribute("Diabetes: Eye Check")]
        DiabetesEyeCheck,
        [System.Xml.Serialization.XmlEnumAttribute("Diabetes: Foot Check")]
        DiabetesFootCheck,
        [System.Xml.Serialization.XmlEnumAttribute("Early Cytology Smear")]
        EarlyCytologySmear,
        Epilepsy,
        [System.Xml.Serialization.XmlEnumAttribute("Epilepsy Annual Rvw")]
        EpilepsyAnnualRvw,
        [System.Xml.Serialization.XmlEnumAttribute("Fasting Glucose Test")]
        FastingGlucoseTest,
        [System.Xml.Serialization.XmlEnumAttribute("Health Check")]
        HealthCheck,
        Hypertension,
        [System.Xml.Serialization.XmlEnumAttribute("Hypertension - Housebound - with NF bloods")]
        HypertensionHouseboundwithNFbloods,
        [System.Xml.Serialization.XmlEnumAttribute("Hypertension Visit Level 1")]
        HypertensionVisitLevel1,
        [System.Xml.Serialization.XmlEnumAttribute("Hypertension Visit Level 2")]
        HypertensionVisitLevel2,
        [System.Xml.Serialization.XmlEnumAttribute("Hypertension Visit Level 3")]
        HypertensionVisitLevel3,
        Hypothyroidism,
        IGS,
        Immunisation,
        [System.Xml.Serialization.XmlEnumAttribute("Influenza Vaccination")]
        InfluenzaVaccination,
        [System.Xml.Serialization.XmlEnumAttribute("Medication Check")]
        MedicationCheck,
        [System.Xml.Serialization.XmlEnumAttribute("Mental Health")]
        MentalHealth,
        [System.Xml.Serialization.XmlEnumAttribute("MGW First Recall")]
        MGWFirstRecall,
        [System.Xml.Serialization.XmlEnumAttribute("MGW Recall")]
        MGWRecall,
        [System.Xml.Serialization.XmlEnumAttribute("Mirena 3 years ( if used as HRT component )")]
        Mirena3yearsifusedasHRTcomponent,
        Miscellaneous,
        Other,
        [System.Xml.Serialization.XmlEnumAttribute("Over 75 Check")]
        Over75Check,
        [System.Xml.Serialization.XmlEnumAttribute("PODIATRY - Diabetes review DEWSBURY")]
        PODIATRYDiabetesreviewDEWSBURY,
        [System.Xml.Serialization.XmlEnumAttribute("Pregnancy test")]
        Pregnancytest,
        [System.Xml.Serialization.XmlEnumAttribute("Recall for potential heart disease patients")]
        Recallforpotentialheartdiseasepatients,
        [System.Xml.Serialization.XmlEnumAttribute("Recall Type(A)")]
        RecallTypeA,
        [System.Xml.Serialization.XmlEnumAttribute("Repeat Blood Test")]
        RepeatBloodTest,
        [System.Xml.Serialization.XmlEnumAttribute("Repeat Bloods - Bone Profile")]
        RepeatBloodsBoneProfile,
        Retinal,
        [System.Xml.Serialization.XmlEnumAttribute("Retinal 6m")]
        Retinal6m,
        Review,
        [System.Xml.Serialization.XmlEnumAttribute("Serum Free T4 level")]
        SerumFreeT4level,
        Stroke,
        [System.Xml.Serialization.XmlEnumAttribute("Stroke and TIA Annual Review")]
        StrokeandTIAAnnualReview,
        [System.Xml.Serialization.XmlEnumAttribute("Stroke/CVA Annual Review")]
        StrokeCVAAnnualReview,
        [System.Xml.Serialization.XmlEnumAttribute("Suspected Flu Review")]
        SuspectedFluReview,
        Tetanus,
        [System.Xml.Serialization.XmlEnumAttribute("Urine test - alb/creat ratio")]
        Urinetestalbcreatratio,
        [System.Xml.Serialization.XmlEnumAttribute("Vasectomy Samples")]
        VasectomySamples,
        [System.Xml.Serialization.XmlEnumAttribute("Warfarin Check")]
        WarfarinCheck,
        [System.Xml.Serialization.XmlEnumAttribute("X-Ray results dueTest")]
        XRayresultsdueTest,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum ClientIntegrationRequestFunctionParametersClinicalEventRelationshipType
    {
        [System.Xml.Serialization.XmlEnumAttribute("Adopted Child")]
        AdoptedChild,
        
        [System.Xml.Serialization.XmlEnumAttribute("Adopted Father")]
        AdoptedFather,
        
        [System.Xml.Serialization.XmlEnumAttribute("Adopted Mother")]
        AdoptedMother,
        
        [System.Xml.Serialization.XmlEnumAttribute("Advisor (Day)")]
        AdvisorDay,
        
        [System.Xml.Serialization.XmlEnumAttribute("Advisor (Night)")]
        AdvisorNight,
        
        [System.Xml.Serialization.XmlEnumAttribute("Aftercare Worker")]
        AftercareWorker,
        Audiologist,
        Aunt,
        Boyfriend,
        
        [System.Xml.Serialization.XmlEnumAttribute("BRIC Worker")]
        BRICWorker,
        Brother,
        
        [System.Xml.Serialization.XmlEnumAttribute("Brother-in-law")]
        Brotherinlaw,
        
        [System.Xml.Serialization.XmlEnumAttribute("CAB Adviser")]
        CABAdviser,
        
        [System.Xml.Serialization.XmlEnumAttribute("CAF Lead Professional")]
        CAFLeadProfessional,
        
        [System.Xml.Serialization.XmlEnumAttribute("Care Co-ordinator")]
        CareCoordinator,
        
        [System.Xml.Serialization.XmlEnumAttribute("Care Lead")]
        CareLead,
        
        [System.Xml.Serialization.XmlEnumAttribute("Care Provider")]
        CareProvider,
        Carer,
        
        [System.Xml.Serialization.XmlEnumAttribute("Case Manager")]
        CaseManager,
        Chaplain,
        Child,
        
        [System.Xml.Serialization.XmlEnumAttribute("Child Protection/CIN Supervisor")]
        ChildProtectionCINSupervisor,
        Chiropodist,
        
        [System.Xml.Serialization.XmlEnumAttribute("Civil Partner")]
        CivilPartner,
        
        [System.Xml.Serialization.XmlEnumAttribute("Clinical Coordinator")]
        ClinicalCoordinator,
        
        [System.Xml.Serialization.XmlEnumAttribute("Clinical Nurse Specialist")]
        ClinicalNurseSpecialist,
        
        [System.Xml.Serialization.XmlEnumAttribute("Clinical Psychologist")]
        ClinicalPsychologist,
        
        [System.Xml.Serialization.XmlEnumAttribute("Community Matron")]
        CommunityMatron,
        
        [System.Xml.Serialization.XmlEnumAttribute("Community Mental Health Nurse")]
        CommunityMentalHealthNurse,
        
        [System.Xml.Serialization.XmlEnumAttribute("Community Midwife")]
        CommunityMidwife,
        
        [System.Xml.Serialization.XmlEnumAttribute("Community Nurse")]
        CommunityNurse,
        
        [System.Xml.Serialization.XmlEnumAttribute("Community Paediatrician")]
        CommunityPaediatrician,
        
        [System.Xml.Serialization.XmlEnumAttribute("Community Psychiatric Nurse")]
        CommunityPsychiatricNurse,
        
        [System.Xml.Serialization.XmlEnumAttribute("Community Support Worker")]
        CommunitySupportWorker,
        
        [System.Xml.Serialization.XmlEnumAttribute("Community Volunteer")]
        CommunityVolunteer,
        Consultant,
        
        [System.Xml.Serialization.XmlEnumAttribute("Continence Advisor")]
        ContinenceAdvisor,
        
        [System.Xml.Serialization.XmlEnumAttribute("Corporate Appointee")]
        CorporateAppointee,
        Counsellor,
        Cousin,
        Daughter,
        
        [System.Xml.Serialization.XmlEnumAttribute("Daughter-in-law")]
        Daughterinlaw,
        Dentist,
        Dependant,
        
        [System.Xml.Serialization.XmlEnumAttribute("Detox Worker")]
        DetoxWorker,
        Dietician,
        
        [System.Xml.Serialization.XmlEnumAttribute("District Nurse")]
        DistrictNurse,
        
        [System.Xml.Serialization.XmlEnumAttribute("Domestic Violence Worker")]
        DomesticViolenceWorker,
        
        [System.Xml.Serialization.XmlEnumAttribute("Educational Psychologist")]
        EducationalPsychologist,
        
        [System.Xml.Serialization.XmlEnumAttribute("ETE (Education, Training and Employment) Worker")]
        ETEEducationTrainingandEmploymentWorker,
        
        [System.Xml.Serialization.XmlEnumAttribute("Ex-husband")]
        Exhusband,
        
        [System.Xml.Serialization.XmlEnumAttribute("Ex-partner")]
        Expartner,
        
        [System.Xml.Serialization.XmlEnumAttribute("Ex-wife")]
        Exwife,
        
        [System.Xml.Serialization.XmlEnumAttribute("Family Member")]
        FamilyMember,
        
        [System.Xml.Serialization.XmlEnumAttribute("Family Nurse")]
        FamilyNurse,
        
        [System.Xml.Serialization.XmlEnumAttribute("Family Support")]
        FamilySupport,
        Father,
        
        [System.Xml.Serialization.XmlEnumAttribute("Father-in-law")]
        Fatherinlaw,
        Fiance,
        Flatmate,
        
        [System.Xml.Serialization.XmlEnumAttribute("Foster Child")]
        FosterChild,
        
        [System.Xml.Serialization.XmlEnumAttribute("Foster Father")]
        FosterFather,
        
        [System.Xml.Serialization.XmlEnumAttribute("Foster Mother")]
        FosterMother,
        
        [System.Xml.Serialization.XmlEnumAttribute("Foster Parent")]
        FosterParent,
        
        [System.Xml.Serialization.XmlEnumAttribute("Fostering Social Worker")]
        FosteringSocialWorker,
        Friend,
        
        [System.Xml.Serialization.XmlEnumAttribute("Funeral Director")]
        FuneralDirector,
        
        [System.Xml.Serialization.XmlEnumAttribute("Generic Worker")]
        GenericWorker,
        Girlfriend,
        GP,
        
        [System.Xml.Serialization.XmlEnumAttribute("GP For Ante-natal Care")]
        GPForAntenatalCare,
        
        [System.Xml.Serialization.XmlEnumAttribute("GP Practice")]
        GPPractice,
        Grandchild,
        Grandfather,
        Grandmother,
        
        [System.Xml.Serialization.XmlEnumAttribute("Group Worker")]
        GroupWorker,
        Guardian,
        
        [System.Xml.Serialization.XmlEnumAttribute("Half Brother")]
        HalfBrother,
        
        [System.Xml.Serialization.XmlEnumAttribute("Half Sister")]
        HalfSister,
        
        [System.Xml.Serialization.XmlEnumAttribute("Harm Reduction Worker")]
        HarmReductionWorker,
        
        [System.Xml.Serialization.XmlEnumAttribute("Health Trainer")]
        HealthTrainer,
        
        [System.Xml.Serialization.XmlEnumAttribute("Health Visitor")]
        HealthVisitor,
        
        [System.Xml.Serialization.XmlEnumAttribute("Heart Failure Specialist Nurse")]
        HeartFailureSpecialistNurse,
        
        [System.Xml.Serialization.XmlEnumAttribute("Home Team Leader")]
        HomeTeamLeader,
        
        [System.Xml.Serialization.XmlEnumAttribute("Hospital In Reach Worker")]
        HospitalInReachWorker,
        
        [System.Xml.Serialization.XmlEnumAttribute("Hospital Paediatrician")]
        HospitalPaediatrician,
        
        [System.Xml.Serialization.XmlEnumAttribute("Housing Support Worker")]
        HousingSupportWorker,
        Husband,
        
        [System.Xml.Serialization.XmlEnumAttribute("Independent Mental Capacity Act Advocate")]
        IndependentMentalCapacityActAdvocate,
        
        [System.Xml.Serialization.XmlEnumAttribute("Independent Reviewing Officer")]
        IndependentReviewingOfficer,
        
        [System.Xml.Serialization.XmlEnumAttribute("Intermediate Care Team")]
        IntermediateCareTeam,
        
        [System.Xml.Serialization.XmlEnumAttribute("Key Palliative Care Member")]
        KeyPalliativeCareMember,
        
        [System.Xml.Serialization.XmlEnumAttribute("Key Worker")]
        KeyWorker,
        Landlord,
        
        [System.Xml.Serialization.XmlEnumAttribute("Macmillan Nurse")]
        MacmillanNurse,
        
        [System.Xml.Serialization.XmlEnumAttribute("Main Assessor")]
        MainAssessor,
        
        [System.Xml.Serialization.XmlEnumAttribute("Main Carer")]
        MainCarer,
        
        [System.Xml.Serialization.XmlEnumAttribute("Maternity Support Worker")]
        MaternitySupportWorker,
        
        [System.Xml.Serialization.XmlEnumAttribute("Mental Health Worker")]
        MentalHealthWorker,
        Mother,
        
        [System.Xml.Serialization.XmlEnumAttribute("Mother-in-law")]
        Motherinlaw,
        
        [System.Xml.Serialization.XmlEnumAttribute("Named Nurse")]
        NamedNurse,
        
        [System.Xml.Serialization.XmlEnumAttribute("Named Prescriber")]
        NamedPrescriber,
        Neighbour,
        Nephew,
        Niece,
        
        [System.Xml.Serialization.XmlEnumAttribute("Non-dependant")]
        Nondependant,
        None,
        
        [System.Xml.Serialization.XmlEnumAttribute("Nursery Nurse")]
        NurseryNurse,
        Obstetrician,
        
        [System.Xml.Serialization.XmlEnumAttribute("Occupational Therapist")]
        OccupationalTherapist,
        Oncologist,
        Optometrist,
        Other,
        
        [System.Xml.Serialization.XmlEnumAttribute("Outreach Worker")]
        OutreachWorker,
        Paediatrician,
        Parent,
        Partner,
        
        [System.Xml.Serialization.XmlEnumAttribute("Person of Religion")]
        PersonofReligion,
        Pharmacist,
        Physiotherapist,
        
        [System.Xml.Serialization.XmlEnumAttribute("Play Specialist")]
        PlaySpecialist,
        
        [System.Xml.Serialization.XmlEnumAttribute("Polygamous Partner")]
        PolygamousPartner,
        
        [System.Xml.Serialization.XmlEnumAttribute("Post Discharge Worker")]
        PostDischargeWorker,
        
        [System.Xml.Serialization.XmlEnumAttribute("Power of Attorney")]
        PowerofAttorney,
        
        [System.Xml.Serialization.XmlEnumAttribute("Practice Nurse")]
        PracticeNurse,
        
        [System.Xml.Serialization.XmlEnumAttribute("Probation Officer")]
        ProbationOfficer,
        
        [System.Xml.Serialization.XmlEnumAttribute("Proxy - Communication")]
        ProxyCommunication,
        
        [System.Xml.Serialization.XmlEnumAttribute("Proxy - Contact")]
        ProxyContact,
        
        [System.Xml.Serialization.XmlEnumAttribute("Proxy - Contact and Communication")]
        ProxyContactandCommunication,
        
        [System.Xml.Serialization.XmlEnumAttribute("PSI Worker")]
        PSIWorker,
        Psychiatrist,
        
        [System.Xml.Serialization.XmlEnumAttribute("Residential Carer")]
        ResidentialCarer,
        
        [System.Xml.Serialization.XmlEnumAttribute("Safeguarding Lead Professional")]
        SafeguardingLeadProfessional,
        
        [System.Xml.Serialization.XmlEnumAttribute("School Health Assistant")]
        SchoolHealthAssistant,
        
        [System.Xml.Serialization.XmlEnumAttribute("School Nurse")]
        SchoolNurse,
        
        [System.Xml.Serialization.XmlEnumAttribute("School Teacher")]
        SchoolTeacher,
        SENCO,
        Sibling,
        Sister,
        
        [System.Xml.Serialization.XmlEnumAttribute("Sister-in-law")]
        Sisterinlaw,
        
        [System.Xml.Serialization.XmlEnumAttribute("Social Care Provider")]
        SocialCareProvider,
        
        [System.Xml.Serialization.XmlEnumAttribute("Social Worker")]
        SocialWorker,
        Solicitor,
        Son,
        
        [System.Xml.Serialization.XmlEnumAttribute("Son-in-law")]
        Soninlaw,
        
        [System.Xml.Serialization.XmlEnumAttribute("Specialist Health Visitor")]
        SpecialistHealthVisitor,
        
        [System.Xml.Serialization.XmlEnumAttribute("Specialist Midwife")]
        SpecialistMidwife,
        
        [System.Xml.Serialization.XmlEnumAttribute("Specialist Nurse")]
        SpecialistNurse,
        
        [System.Xml.Serialization.XmlEnumAttribute("Speech Therapist")]
        SpeechTherapist,
        
        [System.Xml.Serialization.XmlEnumAttribute("Spouse/Partner")]
        SpousePartner,
        
        [System.Xml.Serialization.XmlEnumAttribute("Step-brother")]
        Stepbrother,
        
        [System.Xml.Serialization.XmlEnumAttribute("Step-daughter")]
        Stepdaughter,
        
        [System.Xml.Serialization.XmlEnumAttribute("Step-father")]
        Stepfather,
        
        [System.Xml.Serialization.XmlEnumAttribute("Step-mother")]
        Stepmother,
        
        [System.Xml.Serialization.XmlEnumAttribute("Step-parent")]
        Stepparent,
        
        [System.Xml.Serialization.XmlEnumAttribute("Step-sister")]
        Stepsister,
        
        [System.Xml.Serialization.XmlEnumAttribute("Step-son")]
        Stepson,
        Uncle,
        Unknown,
        
        [System.Xml.Serialization.XmlEnumAttribute("Ward Nurse")]
        WardNurse,
        Warden,
        Wife,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum ClientIntegrationRequestFunctionParametersClinicalEventReminderSeverity
    {
        Low,
        Normal,
        High,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum ClientIntegrationRequestFunctionParametersClinicalEventReportFollowUpActionsFollowUpActionAction
    {
        [System.Xml.Serialization.XmlEnumAttribute("No Further Action")]
        NoFurtherAction,
        [System.Xml.Serialization.XmlEnumAttribute("Make an appointment to see doctor")]
        Makeanappointmenttoseedoctor,
        [System.Xml.Serialization.XmlEnumAttribute("Make an appointment to see nurse")]
        Makeanappointmenttoseenurse,
        [System.Xml.Serialization.XmlEnumAttribute("Need to speak to doctor")]
        Needtospeaktodoctor,
        [System.Xml.Serialization.XmlEnumAttribute("Need to repeat test")]
        Needtorepeattest,
        [System.Xml.Serialization.XmlEnumAttribute("Request Notes")]
        RequestNotes,
        [System.Xml.Serialization.XmlEnumAttribute("Patient To Pick Up Script")]
        PatientToPickUpScript,
        [System.Xml.Serialization.XmlEnumAttribute("Communicate Patient")]
        CommunicatePatient,
        [System.Xml.Serialization.XmlEnumAttribute("Need to speak to nurse")]
        Needtospeaktonurse,
        Other,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum ClientIntegrationRequestFunctionParametersClinicalEventReportResult
    {
        Normal,
        [System.Xml.Serialization.XmlEnumAttribute("Normal, but unexpected")]
        Normalbutunexpected,
        Satisfactory,
        Borderline,
        [System.Xml.Serialization.XmlEnumAttribute("Abnormal, but expected")]
        Abnormalbutexpected,
        Abnormal,
        [System.Xml.Serialization.XmlEnumAttribute("Specimen lost / unusable")]
        Specimenlostunusable,
        Positive,
        Negative,
        Unknown,
        [System.Xml.Serialization.XmlEnumAttribute("Not responded to invitation")]
        Notrespondedtoinvitation,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum ClientIntegrationRequestFunctionParametersClinicalEventReportType
    {
        Pathology,
        Radiology,
        [System.Xml.Serialization.XmlEnumAttribute("Blood Spot")]
        BloodSpot,
        Screening,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum ClientIntegrationRequestFunctionParametersClinicalEventVaccinationPartType
    {
        [System.Xml.Serialization.XmlEnumAttribute("1")]
        Item1,
        [System.Xml.Serialization.XmlEnumAttribute("2")]
        Item2,
        [System.Xml.Serialization.XmlEnumAttribute("3")]
        Item3,
        [System.Xml.Serialization.XmlEnumAttribute("4")]
        Item4,
        [System.Xml.Serialization.XmlEnumAttribute("5")]
        Item5,
        [System.Xml.Serialization.XmlEnumAttribute("6")]
        Item6,
        Single,
        [System.Xml.Serialization.XmlEnumAttribute("1st Scheduled Booster")]
        Item1stScheduledBooster,
        [System.Xml.Serialization.XmlEnumAttribute("2nd Scheduled Booster")]
        Item2ndScheduledBooster,
        Booster,
        [System.Xml.Serialization.XmlEnumAttribute("Unspecified Booster")]
        UnspecifiedBooster,
        [System.Xml.Serialization.XmlEnumAttribute("Adolescent 1")]
        Adolescent1,
        [System.Xml.Serialization.XmlEnumAttribute("Adolescent 2")]
        Adolescent2,
        [System.Xml.Serialization.XmlEnumAttribute("Under 1 yr")]
        Under1yr,
        [System.Xml.Serialization.XmlEnumAttribute("At Birth")]
        AtBirth,
        [System.Xml.Serialization.XmlEnumAttribute("2 Months")]
        Item2Months,
        [System.Xml.Serialization.XmlEnumAttribute("4 Months")]
        Item4Months,
        [System.Xml.Serialization.XmlEnumAttribute("6 Months")]
        Item6Months,
        [System.Xml.Serialization.XmlEnumAttribute("9 Months")]
        Item9Months,
        [System.Xml.Serialization.XmlEnumAttribute("12 Months")]
        Item12Months,
        [System.Xml.Serialization.XmlEnumAttribute("18 Months")]
        Item18Months,
        [System.Xml.Serialization.XmlEnumAttribute("24 Months")]
        Item24Months,
        Primary,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum ClientIntegrationRequestFunctionParametersDemographicsEnglishSpeaker
    {
        Unknown,
        Yes,
        No,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum ClientIntegrationRequestFunctionParametersDemographicsEthnicityCodeScheme
    {
        CTV3,
        Snomed,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum ClientIntegrationRequestFunctionParametersDemographicsMainLanguageCodeScheme
    {
        CTV3,
        Snomed,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum ClientIntegrationRequestFunctionParametersDemographicsMaritalStatusCodeScheme
    {
        CTV3,
        Snomed,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum ClientIntegrationRequestFunctionParametersDemographicsSMSConsent
    {
        Yes,
        No,
    }
    
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    public enum ClientIntegrationRequestFunctionParametersDemographicsSex
    {
        M,
        F,
    }
}
