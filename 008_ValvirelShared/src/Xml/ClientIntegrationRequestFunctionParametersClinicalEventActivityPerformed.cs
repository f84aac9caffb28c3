namespace valviRel.Shared.Xml {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public enum ClientIntegrationRequestFunctionParametersClinicalEventActivityPerformed {
        
        [System.Xml.Serialization.XmlEnumAttribute("Home follow up visit")]
        Homefollowupvisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Gold Standards discussion")]
        GoldStandardsdiscussion,
        
        [System.Xml.Serialization.XmlEnumAttribute("Home Visit 1st Assessment Visit")]
        HomeVisit1stAssessmentVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Infusional therapy")]
        Infusionaltherapy,
        
        [System.Xml.Serialization.XmlEnumAttribute("Neural blockade intervention")]
        Neuralblockadeintervention,
        
        Aromatherapy,
        
        [System.Xml.Serialization.XmlEnumAttribute("Ante Natal")]
        AnteNatal,
        
        Paracentesis,
        
        [System.Xml.Serialization.XmlEnumAttribute("Bed Assessment")]
        BedAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Pleural aspiration")]
        Pleuralaspiration,
        
        [System.Xml.Serialization.XmlEnumAttribute("Joint professional contact")]
        Jointprofessionalcontact,
        
        [System.Xml.Serialization.XmlEnumAttribute("Birth Visit")]
        BirthVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Advice only (Level 1)")]
        AdviceonlyLevel1,
        
        Acupuncture,
        
        [System.Xml.Serialization.XmlEnumAttribute("Review Assessment")]
        ReviewAssessment,
        
        Assessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Bereavement Contact")]
        BereavementContact,
        
        [System.Xml.Serialization.XmlEnumAttribute("")]
        Item,
        
        [System.Xml.Serialization.XmlEnumAttribute("Bereavement First Attendance")]
        BereavementFirstAttendance,
        
        [System.Xml.Serialization.XmlEnumAttribute("Bereavement Visit")]
        BereavementVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Cardiac Rehab")]
        CardiacRehab,
        
        [System.Xml.Serialization.XmlEnumAttribute("Complementary Therapy")]
        ComplementaryTherapy,
        
        Counselling,
        
        [System.Xml.Serialization.XmlEnumAttribute("5yr Health Assessment")]
        Item5yrHealthAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Data Entry")]
        DataEntry,
        
        [System.Xml.Serialization.XmlEnumAttribute("Decongestive Lymphatic Therapy (DLT)")]
        DecongestiveLymphaticTherapyDLT,
        
        [System.Xml.Serialization.XmlEnumAttribute("5yr Repeat")]
        Item5yrRepeat,
        
        [System.Xml.Serialization.XmlEnumAttribute("DNA - did not attend")]
        DNAdidnotattend,
        
        [System.Xml.Serialization.XmlEnumAttribute("5yr Screening")]
        Item5yrScreening,
        
        [System.Xml.Serialization.XmlEnumAttribute("Domiciliary First Visit")]
        DomiciliaryFirstVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Domiciliary Follow Up Visit")]
        DomiciliaryFollowUpVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Access Visit")]
        AccessVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("First Contact")]
        FirstContact,
        
        [System.Xml.Serialization.XmlEnumAttribute("Head massage")]
        Headmassage,
        
        Liaison,
        
        Lymphoedema,
        
        [System.Xml.Serialization.XmlEnumAttribute("Acupuncture assessment")]
        Acupunctureassessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Acupuncture failed visit")]
        Acupuncturefailedvisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Lymphoedema couldn't attend")]
        Lymphoedemacouldntattend,
        
        [System.Xml.Serialization.XmlEnumAttribute("Lymphoedema didn't attend")]
        Lymphoedemadidntattend,
        
        [System.Xml.Serialization.XmlEnumAttribute("Manual Lymphatic Drainage (MLD)")]
        ManualLymphaticDrainageMLD,
        
        [System.Xml.Serialization.XmlEnumAttribute("Acupuncture treatment")]
        Acupuncturetreatment,
        
        [System.Xml.Serialization.XmlEnumAttribute("MDT Discussion")]
        MDTDiscussion,
        
        [System.Xml.Serialization.XmlEnumAttribute("No Access Visit")]
        NoAccessVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Occupational Therapy")]
        OccupationalTherapy,
        
        Physiotherapy,
        
        [System.Xml.Serialization.XmlEnumAttribute("Physiotherapy Assessment")]
        PhysiotherapyAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Physiotherapy Follow Up")]
        PhysiotherapyFollowUp,
        
        [System.Xml.Serialization.XmlEnumAttribute("Pulmonary Rehabilitation")]
        PulmonaryRehabilitation,
        
        Reflexology,
        
        Reiki,
        
        [System.Xml.Serialization.XmlEnumAttribute("Social Work Assessment")]
        SocialWorkAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Administration of Medication")]
        AdministrationofMedication,
        
        [System.Xml.Serialization.XmlEnumAttribute("Social Work Follow Up")]
        SocialWorkFollowUp,
        
        [System.Xml.Serialization.XmlEnumAttribute("Statutory Assessment")]
        StatutoryAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Support Group Attendance")]
        SupportGroupAttendance,
        
        Transfusion,
        
        Treatment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Advice & Support")]
        AdviceSupport,
        
        [System.Xml.Serialization.XmlEnumAttribute("Advice to Child")]
        AdvicetoChild,
        
        [System.Xml.Serialization.XmlEnumAttribute("Agency Check")]
        AgencyCheck,
        
        [System.Xml.Serialization.XmlEnumAttribute("Appliance Fitting")]
        ApplianceFitting,
        
        [System.Xml.Serialization.XmlEnumAttribute("Appliance Manufacturer")]
        ApplianceManufacturer,
        
        [System.Xml.Serialization.XmlEnumAttribute("Appliance Template")]
        ApplianceTemplate,
        
        Appraisal,
        
        [System.Xml.Serialization.XmlEnumAttribute("Assisted Visit")]
        AssistedVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Audio Screening")]
        AudioScreening,
        
        [System.Xml.Serialization.XmlEnumAttribute("Bed Review")]
        BedReview,
        
        [System.Xml.Serialization.XmlEnumAttribute("Behaviour Management")]
        BehaviourManagement,
        
        [System.Xml.Serialization.XmlEnumAttribute("Bereavement Care")]
        BereavementCare,
        
        [System.Xml.Serialization.XmlEnumAttribute("Biomechanics Failed Visit")]
        BiomechanicsFailedVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Biomechanics outcome deterioration")]
        Biomechanicsoutcomedeterioration,
        
        [System.Xml.Serialization.XmlEnumAttribute("Biomechanics outcome improvement")]
        Biomechanicsoutcomeimprovement,
        
        [System.Xml.Serialization.XmlEnumAttribute("Biomechanics outcome no change")]
        Biomechanicsoutcomenochange,
        
        [System.Xml.Serialization.XmlEnumAttribute("Biomechanics outcome resolved")]
        Biomechanicsoutcomeresolved,
        
        [System.Xml.Serialization.XmlEnumAttribute("Biomechanics preassessment conducted")]
        Biomechanicspreassessmentconducted,
        
        [System.Xml.Serialization.XmlEnumAttribute("Biomechanics Review")]
        BiomechanicsReview,
        
        [System.Xml.Serialization.XmlEnumAttribute("Blood Pressure")]
        BloodPressure,
        
        [System.Xml.Serialization.XmlEnumAttribute("Bowel Massage")]
        BowelMassage,
        
        [System.Xml.Serialization.XmlEnumAttribute("Breast Examination")]
        BreastExamination,
        
        CAMHS,
        
        [System.Xml.Serialization.XmlEnumAttribute("Cancelled by department")]
        Cancelledbydepartment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Cancelled by patient")]
        Cancelledbypatient,
        
        [System.Xml.Serialization.XmlEnumAttribute("Cancelled by school")]
        Cancelledbyschool,
        
        [System.Xml.Serialization.XmlEnumAttribute("Care Plan Review")]
        CarePlanReview,
        
        [System.Xml.Serialization.XmlEnumAttribute("Cervical Smear")]
        CervicalSmear,
        
        [System.Xml.Serialization.XmlEnumAttribute("Child * Young Person Activity/Play Interventions")]
        ChildYoungPersonActivityPlayInterventions,
        
        [System.Xml.Serialization.XmlEnumAttribute("Child Development Planning Meeting")]
        ChildDevelopmentPlanningMeeting,
        
        [System.Xml.Serialization.XmlEnumAttribute("Child Health Clinic")]
        ChildHealthClinic,
        
        [System.Xml.Serialization.XmlEnumAttribute("Child Health Promotion")]
        ChildHealthPromotion,
        
        [System.Xml.Serialization.XmlEnumAttribute("Child In Need Meeting")]
        ChildInNeedMeeting,
        
        [System.Xml.Serialization.XmlEnumAttribute("Child Protection")]
        ChildProtection,
        
        [System.Xml.Serialization.XmlEnumAttribute("Child Protection / Well Being Meeting")]
        ChildProtectionWellBeingMeeting,
        
        [System.Xml.Serialization.XmlEnumAttribute("Child protection Review")]
        ChildprotectionReview,
        
        [System.Xml.Serialization.XmlEnumAttribute("Child Wellbeing Meeting")]
        ChildWellbeingMeeting,
        
        [System.Xml.Serialization.XmlEnumAttribute("Chlamydia Endocervical Swab")]
        ChlamydiaEndocervicalSwab,
        
        [System.Xml.Serialization.XmlEnumAttribute("Chlamydia Urine Test")]
        ChlamydiaUrineTest,
        
        [System.Xml.Serialization.XmlEnumAttribute("Clinic Assessment (srch)")]
        ClinicAssessmentsrch,
        
        [System.Xml.Serialization.XmlEnumAttribute("Clinic Failed Visit")]
        ClinicFailedVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Clinic Treatment (hygienist)")]
        ClinicTreatmenthygienist,
        
        [System.Xml.Serialization.XmlEnumAttribute("Clinic Treatment (srch)")]
        ClinicTreatmentsrch,
        
        [System.Xml.Serialization.XmlEnumAttribute("Combined Pill")]
        CombinedPill,
        
        [System.Xml.Serialization.XmlEnumAttribute("Communication Annual Review")]
        CommunicationAnnualReview,
        
        [System.Xml.Serialization.XmlEnumAttribute("Connexions Staff")]
        ConnexionsStaff,
        
        [System.Xml.Serialization.XmlEnumAttribute("Continence assesments")]
        Continenceassesments,
        
        [System.Xml.Serialization.XmlEnumAttribute("Continence Assessment")]
        ContinenceAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Continence Management")]
        ContinenceManagement,
        
        [System.Xml.Serialization.XmlEnumAttribute("Continuing Care Application")]
        ContinuingCareApplication,
        
        [System.Xml.Serialization.XmlEnumAttribute("Continuing Care Assessment")]
        ContinuingCareAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Continuing Care Delivery")]
        ContinuingCareDelivery,
        
        [System.Xml.Serialization.XmlEnumAttribute("Continuing Care Review")]
        ContinuingCareReview,
        
        [System.Xml.Serialization.XmlEnumAttribute("Contraceptive Advice")]
        ContraceptiveAdvice,
        
        [System.Xml.Serialization.XmlEnumAttribute("Contraceptive Education")]
        ContraceptiveEducation,
        
        [System.Xml.Serialization.XmlEnumAttribute("Could not Attend")]
        CouldnotAttend,
        
        [System.Xml.Serialization.XmlEnumAttribute("Court Attendance")]
        CourtAttendance,
        
        [System.Xml.Serialization.XmlEnumAttribute("Crisis Visit")]
        CrisisVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("DCD Assessment")]
        DCDAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Dental Anaesthetic")]
        DentalAnaesthetic,
        
        [System.Xml.Serialization.XmlEnumAttribute("Dental Contact")]
        DentalContact,
        
        [System.Xml.Serialization.XmlEnumAttribute("Dental Minor Surgery")]
        DentalMinorSurgery,
        
        [System.Xml.Serialization.XmlEnumAttribute("Dental Orthodontics")]
        DentalOrthodontics,
        
        [System.Xml.Serialization.XmlEnumAttribute("Dental Perio")]
        DentalPerio,
        
        [System.Xml.Serialization.XmlEnumAttribute("Dental Prevention")]
        DentalPrevention,
        
        [System.Xml.Serialization.XmlEnumAttribute("Dental Prosthetics")]
        DentalProsthetics,
        
        [System.Xml.Serialization.XmlEnumAttribute("Dental Restorations")]
        DentalRestorations,
        
        [System.Xml.Serialization.XmlEnumAttribute("Dental Scale and Polish")]
        DentalScaleandPolish,
        
        [System.Xml.Serialization.XmlEnumAttribute("Dental Sedation")]
        DentalSedation,
        
        Deterioration,
        
        [System.Xml.Serialization.XmlEnumAttribute("Diabetic Assessment")]
        DiabeticAssessment,
        
        Diaphragm,
        
        [System.Xml.Serialization.XmlEnumAttribute("Did not Wait")]
        DidnotWait,
        
        [System.Xml.Serialization.XmlEnumAttribute("Dietary/Nutritional Advice")]
        DietaryNutritionalAdvice,
        
        [System.Xml.Serialization.XmlEnumAttribute("Disabled Facilities Grant Administration")]
        DisabledFacilitiesGrantAdministration,
        
        [System.Xml.Serialization.XmlEnumAttribute("Discharge Planning")]
        DischargePlanning,
        
        [System.Xml.Serialization.XmlEnumAttribute("Discharge without a contact")]
        Dischargewithoutacontact,
        
        Documentation,
        
        [System.Xml.Serialization.XmlEnumAttribute("Dom Assessment (srch)")]
        DomAssessmentsrch,
        
        [System.Xml.Serialization.XmlEnumAttribute("Dom Failed Visit")]
        DomFailedVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Dom Treatment (hygienist)")]
        DomTreatmenthygienist,
        
        [System.Xml.Serialization.XmlEnumAttribute("Dom Treatment (srch)")]
        DomTreatmentsrch,
        
        [System.Xml.Serialization.XmlEnumAttribute("Eating & Drinking")]
        EatingDrinking,
        
        [System.Xml.Serialization.XmlEnumAttribute("Education Staff")]
        EducationStaff,
        
        [System.Xml.Serialization.XmlEnumAttribute("Educational Review")]
        EducationalReview,
        
        [System.Xml.Serialization.XmlEnumAttribute("Emergency Intra Uterine Device")]
        EmergencyIntraUterineDevice,
        
        [System.Xml.Serialization.XmlEnumAttribute("Emergency Pill")]
        EmergencyPill,
        
        [System.Xml.Serialization.XmlEnumAttribute("Enablement Pathway Assessment")]
        EnablementPathwayAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Enablement Pathway Review")]
        EnablementPathwayReview,
        
        [System.Xml.Serialization.XmlEnumAttribute("End of Life Care")]
        EndofLifeCare,
        
        [System.Xml.Serialization.XmlEnumAttribute("Enteral feeding")]
        Enteralfeeding,
        
        [System.Xml.Serialization.XmlEnumAttribute("Epilepsy intervention")]
        Epilepsyintervention,
        
        [System.Xml.Serialization.XmlEnumAttribute("Failed Visit")]
        FailedVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Family Support")]
        FamilySupport,
        
        [System.Xml.Serialization.XmlEnumAttribute("Feeding and Swallowing Advice")]
        FeedingandSwallowingAdvice,
        
        [System.Xml.Serialization.XmlEnumAttribute("Fine Motor")]
        FineMotor,
        
        [System.Xml.Serialization.XmlEnumAttribute("Follow-up")]
        Followup,
        
        [System.Xml.Serialization.XmlEnumAttribute("Formal Clinic Appointment")]
        FormalClinicAppointment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Foster Carer")]
        FosterCarer,
        
        [System.Xml.Serialization.XmlEnumAttribute("Foster carers\' support group")]
        Fostercarerssupportgroup,
        
        [System.Xml.Serialization.XmlEnumAttribute("Foster Panel")]
        FosterPanel,
        
        [System.Xml.Serialization.XmlEnumAttribute("Full Biomechanical Assessment")]
        FullBiomechanicalAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Full Treatment")]
        FullTreatment,
        
        Gait,
        
        [System.Xml.Serialization.XmlEnumAttribute("Gonorrhoea Endocervical Swab")]
        GonorrhoeaEndocervicalSwab,
        
        GP,
        
        [System.Xml.Serialization.XmlEnumAttribute("Group Work")]
        GroupWork,
        
        [System.Xml.Serialization.XmlEnumAttribute("Health needs assesments")]
        Healthneedsassesments,
        
        [System.Xml.Serialization.XmlEnumAttribute("Health needs assessments")]
        Healthneedsassessments,
        
        [System.Xml.Serialization.XmlEnumAttribute("Health Promotion")]
        HealthPromotion,
        
        [System.Xml.Serialization.XmlEnumAttribute("Health Promotion / PHSE")]
        HealthPromotionPHSE,
        
        [System.Xml.Serialization.XmlEnumAttribute("Health Surveillance")]
        HealthSurveillance,
        
        [System.Xml.Serialization.XmlEnumAttribute("Hearing in community medicals")]
        Hearingincommunitymedicals,
        
        [System.Xml.Serialization.XmlEnumAttribute("Hearing in the community medicals")]
        Hearinginthecommunitymedicals,
        
        [System.Xml.Serialization.XmlEnumAttribute("Heart disease prevention")]
        Heartdiseaseprevention,
        
        [System.Xml.Serialization.XmlEnumAttribute("High Vaginal Swab")]
        HighVaginalSwab,
        
        [System.Xml.Serialization.XmlEnumAttribute("Hospital First Visit")]
        HospitalFirstVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Hospital Follow Up Visit")]
        HospitalFollowUpVisit,
        
        Hydrotherapy,
        
        [System.Xml.Serialization.XmlEnumAttribute("Implant Check")]
        ImplantCheck,
        
        [System.Xml.Serialization.XmlEnumAttribute("Implant Insertion")]
        ImplantInsertion,
        
        [System.Xml.Serialization.XmlEnumAttribute("Implant Removal")]
        ImplantRemoval,
        
        [System.Xml.Serialization.XmlEnumAttribute("Implant Renewal")]
        ImplantRenewal,
        
        Improvement,
        
        [System.Xml.Serialization.XmlEnumAttribute("Individual Education Programme")]
        IndividualEducationProgramme,
        
        [System.Xml.Serialization.XmlEnumAttribute("Initial Assessment")]
        InitialAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Initial/ Referral Visit")]
        InitialReferralVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Initiate Treatment Change")]
        InitiateTreatmentChange,
        
        [System.Xml.Serialization.XmlEnumAttribute("Injectable Contraceptive")]
        InjectableContraceptive,
        
        [System.Xml.Serialization.XmlEnumAttribute("Install oxygen concentrator")]
        Installoxygenconcentrator,
        
        [System.Xml.Serialization.XmlEnumAttribute("Intra Uterine Device Check")]
        IntraUterineDeviceCheck,
        
        [System.Xml.Serialization.XmlEnumAttribute("Intra Uterine Device Insertion")]
        IntraUterineDeviceInsertion,
        
        [System.Xml.Serialization.XmlEnumAttribute("Intra Uterine Device Removal")]
        IntraUterineDeviceRemoval,
        
        [System.Xml.Serialization.XmlEnumAttribute("Intra Uterine Device Renewal")]
        IntraUterineDeviceRenewal,
        
        [System.Xml.Serialization.XmlEnumAttribute("Intra Uterine System Check")]
        IntraUterineSystemCheck,
        
        [System.Xml.Serialization.XmlEnumAttribute("Intra Uterine System Insertion")]
        IntraUterineSystemInsertion,
        
        [System.Xml.Serialization.XmlEnumAttribute("Intra Uterine System Removal")]
        IntraUterineSystemRemoval,
        
        [System.Xml.Serialization.XmlEnumAttribute("Intra Uterine System Renewal")]
        IntraUterineSystemRenewal,
        
        [System.Xml.Serialization.XmlEnumAttribute("LAC Nurse")]
        LACNurse,
        
        [System.Xml.Serialization.XmlEnumAttribute("Latex Condoms")]
        LatexCondoms,
        
        [System.Xml.Serialization.XmlEnumAttribute("Learning Diability support")]
        LearningDiabilitysupport,
        
        [System.Xml.Serialization.XmlEnumAttribute("Learning Disability Assessment")]
        LearningDisabilityAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Learning Disability Care Planning")]
        LearningDisabilityCarePlanning,
        
        [System.Xml.Serialization.XmlEnumAttribute("Learning Disability Review")]
        LearningDisabilityReview,
        
        [System.Xml.Serialization.XmlEnumAttribute("Learning disability support")]
        Learningdisabilitysupport,
        
        [System.Xml.Serialization.XmlEnumAttribute("Leg ulcer management")]
        Legulcermanagement,
        
        [System.Xml.Serialization.XmlEnumAttribute("Liaise with carer")]
        Liaisewithcarer,
        
        [System.Xml.Serialization.XmlEnumAttribute("Liaise with other professionals")]
        Liaisewithotherprofessionals,
        
        [System.Xml.Serialization.XmlEnumAttribute("Liaison with SS OT")]
        LiaisonwithSSOT,
        
        [System.Xml.Serialization.XmlEnumAttribute("Liase with carer")]
        Liasewithcarer,
        
        [System.Xml.Serialization.XmlEnumAttribute("Liase with other Professionals")]
        LiasewithotherProfessionals,
        
        [System.Xml.Serialization.XmlEnumAttribute("Liason/ Translation")]
        LiasonTranslation,
        
        [System.Xml.Serialization.XmlEnumAttribute("Listening Visit")]
        ListeningVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Looked After Children\'s Health Assessment")]
        LookedAfterChildrensHealthAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Looked After Children\'s Statutory Review")]
        LookedAfterChildrensStatutoryReview,
        
        [System.Xml.Serialization.XmlEnumAttribute("Lubricating Gel")]
        LubricatingGel,
        
        [System.Xml.Serialization.XmlEnumAttribute("Lycra garment")]
        Lycragarment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Medication Review")]
        MedicationReview,
        
        [System.Xml.Serialization.XmlEnumAttribute("Mobility Group")]
        MobilityGroup,
        
        [System.Xml.Serialization.XmlEnumAttribute("Mobility-Pysiotherapy")]
        MobilityPysiotherapy,
        
        [System.Xml.Serialization.XmlEnumAttribute("Nail care only")]
        Nailcareonly,
        
        [System.Xml.Serialization.XmlEnumAttribute("Nail Pathology assesment")]
        NailPathologyassesment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Nail surgery preassessment conducted")]
        Nailsurgerypreassessmentconducted,
        
        [System.Xml.Serialization.XmlEnumAttribute("Nail surgery redressing")]
        Nailsurgeryredressing,
        
        [System.Xml.Serialization.XmlEnumAttribute("Natural Method")]
        NaturalMethod,
        
        [System.Xml.Serialization.XmlEnumAttribute("Nebuliser service")]
        Nebuliserservice,
        
        Neurodevelopment,
        
        [System.Xml.Serialization.XmlEnumAttribute("New Care Plan")]
        NewCarePlan,
        
        [System.Xml.Serialization.XmlEnumAttribute("NHS Premises")]
        NHSPremises,
        
        [System.Xml.Serialization.XmlEnumAttribute("No Change")]
        NoChange,
        
        [System.Xml.Serialization.XmlEnumAttribute("Non Latex Condoms")]
        NonLatexCondoms,
        
        [System.Xml.Serialization.XmlEnumAttribute("Non Medical Prescribing")]
        NonMedicalPrescribing,
        
        [System.Xml.Serialization.XmlEnumAttribute("Non-Compliant with Treatment")]
        NonCompliantwithTreatment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Nurse Led Clinic")]
        NurseLedClinic,
        
        [System.Xml.Serialization.XmlEnumAttribute("Nursing Home First Visit")]
        NursingHomeFirstVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Nursing Home Follow Up")]
        NursingHomeFollowUp,
        
        [System.Xml.Serialization.XmlEnumAttribute("Nursing Procedure")]
        NursingProcedure,
        
        [System.Xml.Serialization.XmlEnumAttribute("On Call")]
        OnCall,
        
        [System.Xml.Serialization.XmlEnumAttribute("Oncology Nursing Support")]
        OncologyNursingSupport,
        
        [System.Xml.Serialization.XmlEnumAttribute("Orthotics provision/support")]
        Orthoticsprovisionsupport,
        
        [System.Xml.Serialization.XmlEnumAttribute("Other Age Group Report")]
        OtherAgeGroupReport,
        
        [System.Xml.Serialization.XmlEnumAttribute("Other Age group Screening")]
        OtherAgegroupScreening,
        
        [System.Xml.Serialization.XmlEnumAttribute("Other Age Repeat")]
        OtherAgeRepeat,
        
        [System.Xml.Serialization.XmlEnumAttribute("Other Educational Meeting")]
        OtherEducationalMeeting,
        
        [System.Xml.Serialization.XmlEnumAttribute("Other Health Assessment")]
        OtherHealthAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Other Reports")]
        OtherReports,
        
        [System.Xml.Serialization.XmlEnumAttribute("Outpatient First Visit")]
        OutpatientFirstVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Outpatient Follow Up Visit")]
        OutpatientFollowUpVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Outreach Clinic")]
        OutreachClinic,
        
        [System.Xml.Serialization.XmlEnumAttribute("Outside District")]
        OutsideDistrict,
        
        [System.Xml.Serialization.XmlEnumAttribute("Palliative Care")]
        PalliativeCare,
        
        [System.Xml.Serialization.XmlEnumAttribute("Palliative Care Meeting")]
        PalliativeCareMeeting,
        
        [System.Xml.Serialization.XmlEnumAttribute("Panel Application")]
        PanelApplication,
        
        [System.Xml.Serialization.XmlEnumAttribute("Parent education")]
        Parenteducation,
        
        [System.Xml.Serialization.XmlEnumAttribute("Patient Not Seen")]
        PatientNotSeen,
        
        [System.Xml.Serialization.XmlEnumAttribute("Patient/ Carer Support")]
        PatientCarerSupport,
        
        [System.Xml.Serialization.XmlEnumAttribute("People with learning disabilities")]
        Peoplewithlearningdisabilities,
        
        [System.Xml.Serialization.XmlEnumAttribute("People with physical disabilities")]
        Peoplewithphysicaldisabilities,
        
        Perception,
        
        [System.Xml.Serialization.XmlEnumAttribute("Personal Care")]
        PersonalCare,
        
        [System.Xml.Serialization.XmlEnumAttribute("Planned visit")]
        Plannedvisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Play Assessment")]
        PlayAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Play Therapy")]
        PlayTherapy,
        
        [System.Xml.Serialization.XmlEnumAttribute("Podiatric Surgery")]
        PodiatricSurgery,
        
        [System.Xml.Serialization.XmlEnumAttribute("Podiatry Diabetic Client")]
        PodiatryDiabeticClient,
        
        [System.Xml.Serialization.XmlEnumAttribute("Podiatry high dependency")]
        Podiatryhighdependency,
        
        [System.Xml.Serialization.XmlEnumAttribute("Podiatry High podiatric care")]
        PodiatryHighpodiatriccare,
        
        [System.Xml.Serialization.XmlEnumAttribute("Podopaediatric assesment")]
        Podopaediatricassesment,
        
        [System.Xml.Serialization.XmlEnumAttribute("podopaediatric review")]
        podopaediatricreview,
        
        [System.Xml.Serialization.XmlEnumAttribute("Post Natal")]
        PostNatal,
        
        [System.Xml.Serialization.XmlEnumAttribute("Postnatal depression support group")]
        Postnataldepressionsupportgroup,
        
        [System.Xml.Serialization.XmlEnumAttribute("Postnatal support group")]
        Postnatalsupportgroup,
        
        [System.Xml.Serialization.XmlEnumAttribute("Postural care")]
        Posturalcare,
        
        [System.Xml.Serialization.XmlEnumAttribute("Power-chair practice")]
        Powerchairpractice,
        
        [System.Xml.Serialization.XmlEnumAttribute("Practice Nurses")]
        PracticeNurses,
        
        Praxis,
        
        [System.Xml.Serialization.XmlEnumAttribute("Pre Abortion Counselling")]
        PreAbortionCounselling,
        
        [System.Xml.Serialization.XmlEnumAttribute("Pre-Assessment")]
        PreAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Pregnancy Related")]
        PregnancyRelated,
        
        [System.Xml.Serialization.XmlEnumAttribute("Pregnancy Test")]
        PregnancyTest,
        
        [System.Xml.Serialization.XmlEnumAttribute("Pressure ulcer management")]
        Pressureulcermanagement,
        
        [System.Xml.Serialization.XmlEnumAttribute("Progestogen Only Pill")]
        ProgestogenOnlyPill,
        
        [System.Xml.Serialization.XmlEnumAttribute("Psychological Intervention")]
        PsychologicalIntervention,
        
        [System.Xml.Serialization.XmlEnumAttribute("Public Health")]
        PublicHealth,
        
        [System.Xml.Serialization.XmlEnumAttribute("Re-assessment")]
        Reassessment,
        
        Rebound,
        
        [System.Xml.Serialization.XmlEnumAttribute("Record Keeping")]
        RecordKeeping,
        
        [System.Xml.Serialization.XmlEnumAttribute("Recording Weights")]
        RecordingWeights,
        
        [System.Xml.Serialization.XmlEnumAttribute("Referral for Abortion")]
        ReferralforAbortion,
        
        [System.Xml.Serialization.XmlEnumAttribute("Referral To GP")]
        ReferralToGP,
        
        [System.Xml.Serialization.XmlEnumAttribute("Referral To Other Agencies")]
        ReferralToOtherAgencies,
        
        [System.Xml.Serialization.XmlEnumAttribute("Rehab-Physiotherapy")]
        RehabPhysiotherapy,
        
        [System.Xml.Serialization.XmlEnumAttribute("Remove oxygen concentrator")]
        Removeoxygenconcentrator,
        
        [System.Xml.Serialization.XmlEnumAttribute("Renal Nursing Support")]
        RenalNursingSupport,
        
        [System.Xml.Serialization.XmlEnumAttribute("Report Writing")]
        ReportWriting,
        
        Reporting,
        
        Resolved,
        
        [System.Xml.Serialization.XmlEnumAttribute("Respiratory intervention")]
        Respiratoryintervention,
        
        [System.Xml.Serialization.XmlEnumAttribute("Respiratory-Physiotherapy")]
        RespiratoryPhysiotherapy,
        
        Respite,
        
        Review,
        
        [System.Xml.Serialization.XmlEnumAttribute("School clinic")]
        Schoolclinic,
        
        [System.Xml.Serialization.XmlEnumAttribute("School Review")]
        SchoolReview,
        
        [System.Xml.Serialization.XmlEnumAttribute("Seating Assessment")]
        SeatingAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Seating Repair")]
        SeatingRepair,
        
        [System.Xml.Serialization.XmlEnumAttribute("Seating Review")]
        SeatingReview,
        
        Sensory,
        
        [System.Xml.Serialization.XmlEnumAttribute("Service not offered")]
        Servicenotoffered,
        
        [System.Xml.Serialization.XmlEnumAttribute("Sexual Health Advice")]
        SexualHealthAdvice,
        
        [System.Xml.Serialization.XmlEnumAttribute("Sexual Health History")]
        SexualHealthHistory,
        
        [System.Xml.Serialization.XmlEnumAttribute("Shared Care")]
        SharedCare,
        
        [System.Xml.Serialization.XmlEnumAttribute("Skilled Nursing")]
        SkilledNursing,
        
        [System.Xml.Serialization.XmlEnumAttribute("Skilled Nursing 1")]
        SkilledNursing1,
        
        [System.Xml.Serialization.XmlEnumAttribute("Skilled Nursing 2")]
        SkilledNursing2,
        
        [System.Xml.Serialization.XmlEnumAttribute("Smoking Cessation")]
        SmokingCessation,
        
        [System.Xml.Serialization.XmlEnumAttribute("Social Services")]
        SocialServices,
        
        [System.Xml.Serialization.XmlEnumAttribute("Social Support")]
        SocialSupport,
        
        [System.Xml.Serialization.XmlEnumAttribute("Spermicide Gels")]
        SpermicideGels,
        
        [System.Xml.Serialization.XmlEnumAttribute("Spermicide Pessaries")]
        SpermicidePessaries,
        
        [System.Xml.Serialization.XmlEnumAttribute("Spiritual & Religious Assessment")]
        SpiritualReligiousAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Spiritual & Religious care")]
        SpiritualReligiouscare,
        
        Splinting,
        
        Standing,
        
        [System.Xml.Serialization.XmlEnumAttribute("Stress awareness")]
        Stressawareness,
        
        [System.Xml.Serialization.XmlEnumAttribute("Stroke Confidence Group")]
        StrokeConfidenceGroup,
        
        [System.Xml.Serialization.XmlEnumAttribute("Subsequent Visit")]
        SubsequentVisit,
        
        [System.Xml.Serialization.XmlEnumAttribute("Substance Misuse")]
        SubstanceMisuse,
        
        [System.Xml.Serialization.XmlEnumAttribute("Support Siblings")]
        SupportSiblings,
        
        [System.Xml.Serialization.XmlEnumAttribute("Support to Carer/Family")]
        SupporttoCarerFamily,
        
        [System.Xml.Serialization.XmlEnumAttribute("Switch Assessment")]
        SwitchAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Symptom Management")]
        SymptomManagement,
        
        [System.Xml.Serialization.XmlEnumAttribute("Teaching Others")]
        TeachingOthers,
        
        [System.Xml.Serialization.XmlEnumAttribute("Tel Carer")]
        TelCarer,
        
        [System.Xml.Serialization.XmlEnumAttribute("Tel Child")]
        TelChild,
        
        [System.Xml.Serialization.XmlEnumAttribute("Tel Children\'s Centres/Family Centres")]
        TelChildrensCentresFamilyCentres,
        
        [System.Xml.Serialization.XmlEnumAttribute("Tel Education")]
        TelEducation,
        
        [System.Xml.Serialization.XmlEnumAttribute("Tel Family")]
        TelFamily,
        
        [System.Xml.Serialization.XmlEnumAttribute("Tel GP")]
        TelGP,
        
        [System.Xml.Serialization.XmlEnumAttribute("Tel Health Visitor")]
        TelHealthVisitor,
        
        [System.Xml.Serialization.XmlEnumAttribute("Tel Psychology")]
        TelPsychology,
        
        [System.Xml.Serialization.XmlEnumAttribute("Tel School Nurse")]
        TelSchoolNurse,
        
        [System.Xml.Serialization.XmlEnumAttribute("Tel Secondary Care")]
        TelSecondaryCare,
        
        [System.Xml.Serialization.XmlEnumAttribute("Tel Social Services")]
        TelSocialServices,
        
        Telephone,
        
        [System.Xml.Serialization.XmlEnumAttribute("Telephone Advice/ Support")]
        TelephoneAdviceSupport,
        
        [System.Xml.Serialization.XmlEnumAttribute("Telephone Contact")]
        TelephoneContact,
        
        [System.Xml.Serialization.XmlEnumAttribute("Thalassaemia Support")]
        ThalassaemiaSupport,
        
        Therapy,
        
        [System.Xml.Serialization.XmlEnumAttribute("Tracheostomy care")]
        Tracheostomycare,
        
        [System.Xml.Serialization.XmlEnumAttribute("Training Observation")]
        TrainingObservation,
        
        Travel,
        
        [System.Xml.Serialization.XmlEnumAttribute("Trouble shooting enteral fedding")]
        Troubleshootingenteralfedding,
        
        [System.Xml.Serialization.XmlEnumAttribute("Trouble shooting enteral feeding")]
        Troubleshootingenteralfeeding,
        
        [System.Xml.Serialization.XmlEnumAttribute("Ultra Sound Scan")]
        UltraSoundScan,
        
        [System.Xml.Serialization.XmlEnumAttribute("Unplanned Intervention")]
        UnplannedIntervention,
        
        [System.Xml.Serialization.XmlEnumAttribute("Vision & Hearing")]
        VisionHearing,
        
        [System.Xml.Serialization.XmlEnumAttribute("Vision in community medicals")]
        Visionincommunitymedicals,
        
        [System.Xml.Serialization.XmlEnumAttribute("Visual Perception")]
        VisualPerception,
        
        [System.Xml.Serialization.XmlEnumAttribute("Visual Screening")]
        VisualScreening,
        
        Weight,
        
        [System.Xml.Serialization.XmlEnumAttribute("Wheelchair Assessment")]
        WheelchairAssessment,
        
        [System.Xml.Serialization.XmlEnumAttribute("Wheelchair Review")]
        WheelchairReview,
        
        [System.Xml.Serialization.XmlEnumAttribute("wheelchair service")]
        wheelchairservice,
        
        [System.Xml.Serialization.XmlEnumAttribute("Wound care")]
        Woundcare,
        
        [System.Xml.Serialization.XmlEnumAttribute("Youth Offending Service")]
        YouthOffendingService,
    }
}
