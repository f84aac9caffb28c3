namespace valviRel.Shared.Xml
{
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum ClientIntegrationRequestFunctionParametersClinicalEventLetterType
    {

        [System.Xml.Serialization.XmlEnumAttribute("Prescription/Medication details")]
        PrescriptionMedicationdetails,

        [System.Xml.Serialization.XmlEnumAttribute("Post Natal/ 6 Week Check")]
        PostNatal6WeekCheck,

        Annotations,

        [System.Xml.Serialization.XmlEnumAttribute("List Action Letter")]
        ListActionLetter,

        [System.Xml.Serialization.XmlEnumAttribute("Treatment & drugs awaiting hosp admission")]
        Treatmentdrugsawaitinghospadmission,

        [System.Xml.Serialization.XmlEnumAttribute("Letter to Patients")]
        LettertoPatients,

        [System.Xml.Serialization.XmlEnumAttribute("Clinic Letter")]
        ClinicLetter,

        [System.Xml.Serialization.XmlEnumAttribute("Foreign Travel - Immunisation Record")]
        ForeignTravelImmunisationRecord,

        [System.Xml.Serialization.XmlEnumAttribute("Notes Sent to Solicitor")]
        NotesSenttoSolicitor,

        [System.Xml.Serialization.XmlEnumAttribute("Payment Before Report")]
        PaymentBeforeReport,

        [System.Xml.Serialization.XmlEnumAttribute("Speech and Language Therapy")]
        SpeechandLanguageTherapy,

        [System.Xml.Serialization.XmlEnumAttribute("Urgent Referrals")]
        UrgentReferrals,

        [System.Xml.Serialization.XmlEnumAttribute("Diabetes, Endocrinology & General Medicine")]
        DiabetesEndocrinologyGeneralMedicine,

        [System.Xml.Serialization.XmlEnumAttribute("Child Adolescent & Family Services")]
        ChildAdolescentFamilyServices,

        Dermatology,

        [System.Xml.Serialization.XmlEnumAttribute("Baby Check 6-8 weeks")]
        BabyCheck68weeks,

        [System.Xml.Serialization.XmlEnumAttribute("Incapacity for work report")]
        Incapacityforworkreport,

        [System.Xml.Serialization.XmlEnumAttribute("Psychosocial assessment of deliberate self harm")]
        Psychosocialassessmentofdeliberateselfharm,

        [System.Xml.Serialization.XmlEnumAttribute("Proforma for Implanon")]
        ProformaforImplanon,

        [System.Xml.Serialization.XmlEnumAttribute("Multi-Disciplinary Team Meeting")]
        MultiDisciplinaryTeamMeeting,

        [System.Xml.Serialization.XmlEnumAttribute("Summary of assessed needs")]
        Summaryofassessedneeds,

        [System.Xml.Serialization.XmlEnumAttribute("CPA Plan")]
        CPAPlan,

        [System.Xml.Serialization.XmlEnumAttribute("Private Referral")]
        PrivateReferral,

        [System.Xml.Serialization.XmlEnumAttribute("Endoscopy Report")]
        EndoscopyReport,

        [System.Xml.Serialization.XmlEnumAttribute("Acute Low Back Pain Service")]
        AcuteLowBackPainService,

        [System.Xml.Serialization.XmlEnumAttribute("Podiatry Service")]
        PodiatryService,

        [System.Xml.Serialization.XmlEnumAttribute("Histology Report")]
        HistologyReport,

        [System.Xml.Serialization.XmlEnumAttribute("Stop smoking service")]
        Stopsmokingservice,

        [System.Xml.Serialization.XmlEnumAttribute("GOS18 report")]
        GOS18report,

        [System.Xml.Serialization.XmlEnumAttribute("Discharge summary")]
        Dischargesummary,

        Spirometry,

        [System.Xml.Serialization.XmlEnumAttribute("Urine Result")]
        UrineResult,

        [System.Xml.Serialization.XmlEnumAttribute("Rapid Access Chest Final Report")]
        RapidAccessChestFinalReport,

        [System.Xml.Serialization.XmlEnumAttribute("Community Pharmacy Scheme")]
        CommunityPharmacyScheme,

        [System.Xml.Serialization.XmlEnumAttribute("Outpatient Prescription Sheets")]
        OutpatientPrescriptionSheets,

        [System.Xml.Serialization.XmlEnumAttribute("Diabetic Eye Screening Scheme")]
        DiabeticEyeScreeningScheme,

        [System.Xml.Serialization.XmlEnumAttribute("CT Scan")]
        CTScan,

        [System.Xml.Serialization.XmlEnumAttribute("Angiography Report")]
        AngiographyReport,

        [System.Xml.Serialization.XmlEnumAttribute("Angioplasty Report")]
        AngioplastyReport,

        [System.Xml.Serialization.XmlEnumAttribute("Bone Density Report")]
        BoneDensityReport,

        [System.Xml.Serialization.XmlEnumAttribute("Sigmoidoscopy Report")]
        SigmoidoscopyReport,

        [System.Xml.Serialization.XmlEnumAttribute("Gastroscopy Report")]
        GastroscopyReport,

        [System.Xml.Serialization.XmlEnumAttribute("Bronchoscopy Report")]
        BronchoscopyReport,

        [System.Xml.Serialization.XmlEnumAttribute("Colonoscopy Report")]
        ColonoscopyReport,

        [System.Xml.Serialization.XmlEnumAttribute("Haddon House")]
        HaddonHouse,

        [System.Xml.Serialization.XmlEnumAttribute("Operation note")]
        Operationnote,

        IPSS,

        [System.Xml.Serialization.XmlEnumAttribute("Consent Forms")]
        ConsentForms,

        [System.Xml.Serialization.XmlEnumAttribute("Video Consent")]
        VideoConsent,

        [System.Xml.Serialization.XmlEnumAttribute("Ante-Natal Scans")]
        AnteNatalScans,

        Phoenix,

        [System.Xml.Serialization.XmlEnumAttribute("Shared Care Drug Treatment")]
        SharedCareDrugTreatment,

        Invoice,

        [System.Xml.Serialization.XmlEnumAttribute("Continence reassessment")]
        Continencereassessment,

        [System.Xml.Serialization.XmlEnumAttribute("Follow-up Review Letter")]
        FollowupReviewLetter,

        [System.Xml.Serialization.XmlEnumAttribute("First Visit Letter")]
        FirstVisitLetter,

        Protocol,

        [System.Xml.Serialization.XmlEnumAttribute("Ophthalmic Services")]
        OphthalmicServices,

        [System.Xml.Serialization.XmlEnumAttribute("Smear Result")]
        SmearResult,

        [System.Xml.Serialization.XmlEnumAttribute("Retinal Screening")]
        RetinalScreening,

        [System.Xml.Serialization.XmlEnumAttribute("Mother & Baby Discharge Summary")]
        MotherBabyDischargeSummary,

        Mammogram,

        Medical,

        [System.Xml.Serialization.XmlEnumAttribute("New Patient Repeat Medication Form")]
        NewPatientRepeatMedicationForm,

        [System.Xml.Serialization.XmlEnumAttribute("Outpatient - Advice to GP re Medication")]
        OutpatientAdvicetoGPreMedication,

        [System.Xml.Serialization.XmlEnumAttribute("Two Week Wait Referral")]
        TwoWeekWaitReferral,

        [System.Xml.Serialization.XmlEnumAttribute("Hearing Test")]
        HearingTest,

        [System.Xml.Serialization.XmlEnumAttribute("HAD Scale")]
        HADScale,

        [System.Xml.Serialization.XmlEnumAttribute("Home Blood Pressure Readings")]
        HomeBloodPressureReadings,

        Histopathology,

        Echocardiogram,

        [System.Xml.Serialization.XmlEnumAttribute("X-ray Results")]
        XrayResults,

        Vitalograph,

        [System.Xml.Serialization.XmlEnumAttribute("Discharge & Prescription Sheet")]
        DischargePrescriptionSheet,

        [System.Xml.Serialization.XmlEnumAttribute("Clinical Letter")]
        ClinicalLetter,

        [System.Xml.Serialization.XmlEnumAttribute("Letter from Patient")]
        LetterfromPatient,

        [System.Xml.Serialization.XmlEnumAttribute("Antenatal Bloods")]
        AntenatalBloods,

        [System.Xml.Serialization.XmlEnumAttribute("Physiotherapy Discharge")]
        PhysiotherapyDischarge,

        [System.Xml.Serialization.XmlEnumAttribute("Consent Form")]
        ConsentForm,

        [System.Xml.Serialization.XmlEnumAttribute("Patient Contact")]
        PatientContact,

        Hoof,

        [System.Xml.Serialization.XmlEnumAttribute("Notification of Death")]
        NotificationofDeath,

        [System.Xml.Serialization.XmlEnumAttribute("Referral and Booking Service")]
        ReferralandBookingService,

        [System.Xml.Serialization.XmlEnumAttribute("DVLA Report")]
        DVLAReport,

        ECG,

        Reviews,

        [System.Xml.Serialization.XmlEnumAttribute("Maternity Screening Report")]
        MaternityScreeningReport,

        [System.Xml.Serialization.XmlEnumAttribute("Appointment Letter")]
        AppointmentLetter,

        [System.Xml.Serialization.XmlEnumAttribute("Rapid Access")]
        RapidAccess,

        [System.Xml.Serialization.XmlEnumAttribute("Ultrasound / Scan results")]
        UltrasoundScanresults,

        [System.Xml.Serialization.XmlEnumAttribute("Child Protection")]
        ChildProtection,

        Reports,

        Assessments,

        [System.Xml.Serialization.XmlEnumAttribute("Medical Reports")]
        MedicalReports,

        [System.Xml.Serialization.XmlEnumAttribute("Hospital Letter")]
        HospitalLetter,

        [System.Xml.Serialization.XmlEnumAttribute("Notes review")]
        Notesreview,

        [System.Xml.Serialization.XmlEnumAttribute("Message from patient")]
        Messagefrompatient,

        [System.Xml.Serialization.XmlEnumAttribute("Message from third party")]
        Messagefromthirdparty,

        [System.Xml.Serialization.XmlEnumAttribute("Reviewing results")]
        Reviewingresults,

        [System.Xml.Serialization.XmlEnumAttribute("DWP Reports")]
        DWPReports,

        [System.Xml.Serialization.XmlEnumAttribute("Telephone to to third party")]
        Telephonetotothirdparty,

        [System.Xml.Serialization.XmlEnumAttribute("Summarising of notes")]
        Summarisingofnotes,

        [System.Xml.Serialization.XmlEnumAttribute("Prescription query")]
        Prescriptionquery,

        [System.Xml.Serialization.XmlEnumAttribute("X Ray Report")]
        XRayReport,

        [System.Xml.Serialization.XmlEnumAttribute("Walk In Centre")]
        WalkInCentre,

        [System.Xml.Serialization.XmlEnumAttribute("Gp Co-op fax")]
        GpCoopfax,

        [System.Xml.Serialization.XmlEnumAttribute("Accident and Emergency Letter")]
        AccidentandEmergencyLetter,

        [System.Xml.Serialization.XmlEnumAttribute("NHS Direct FAX")]
        NHSDirectFAX,

        [System.Xml.Serialization.XmlEnumAttribute("Therapy Discharge Letter")]
        TherapyDischargeLetter,

        [System.Xml.Serialization.XmlEnumAttribute("Discharge Letter")]
        DischargeLetter,

        [System.Xml.Serialization.XmlEnumAttribute("Referrals In")]
        ReferralsIn,

        Results,

        [System.Xml.Serialization.XmlEnumAttribute("Out of Hours")]
        OutofHours,

        [System.Xml.Serialization.XmlEnumAttribute("Online Referral")]
        OnlineReferral,

        Referral,

        [System.Xml.Serialization.XmlEnumAttribute("Call/Recall - Miscellaneous")]
        CallRecallMiscellaneous,

        [System.Xml.Serialization.XmlEnumAttribute("E-mail")]
        Email,

        Miscellaneous,

        [System.Xml.Serialization.XmlEnumAttribute("Hospital Discharge Letter")]
        HospitalDischargeLetter,

        Telephone,

        [System.Xml.Serialization.XmlEnumAttribute("Call/Recall - Diabetes")]
        CallRecallDiabetes,

        [System.Xml.Serialization.XmlEnumAttribute("Call/Recall")]
        CallRecall,

        [System.Xml.Serialization.XmlEnumAttribute("A&E")]
        AE,

        [System.Xml.Serialization.XmlEnumAttribute("Call/Recall - Asthma")]
        CallRecallAsthma,

        [System.Xml.Serialization.XmlEnumAttribute("Call/Recall - Review")]
        CallRecallReview,

        [System.Xml.Serialization.XmlEnumAttribute("Call/Recall - Immunisation")]
        CallRecallImmunisation,

        [System.Xml.Serialization.XmlEnumAttribute("Call/Recall - Cervical Smear")]
        CallRecallCervicalSmear,

        [System.Xml.Serialization.XmlEnumAttribute("General Letter")]
        GeneralLetter,

        [System.Xml.Serialization.XmlEnumAttribute("Palliative Referral In")]
        PalliativeReferralIn,

        [System.Xml.Serialization.XmlEnumAttribute("Specialist Letter")]
        SpecialistLetter,

        [System.Xml.Serialization.XmlEnumAttribute("Community Psychiatric Nurse Letter")]
        CommunityPsychiatricNurseLetter,

        [System.Xml.Serialization.XmlEnumAttribute("Paper Referral")]
        PaperReferral,

        [System.Xml.Serialization.XmlEnumAttribute("General Document")]
        GeneralDocument,

        Document,

        [System.Xml.Serialization.XmlEnumAttribute("Choose And Book Referral")]
        ChooseAndBookReferral,

        [System.Xml.Serialization.XmlEnumAttribute("Insurance Report")]
        InsuranceReport,

        [System.Xml.Serialization.XmlEnumAttribute("Educational Document")]
        EducationalDocument,

        [System.Xml.Serialization.XmlEnumAttribute("Physiotherapy Letter")]
        PhysiotherapyLetter,

        [System.Xml.Serialization.XmlEnumAttribute("Domiciliary Letter")]
        DomiciliaryLetter,

        [System.Xml.Serialization.XmlEnumAttribute("DNA Letter")]
        DNALetter,

        [System.Xml.Serialization.XmlEnumAttribute("Request Form")]
        RequestForm,

        DRUMs,

        [System.Xml.Serialization.XmlEnumAttribute("Allow Natural Death Order")]
        AllowNaturalDeathOrder,

        Anaesthetics,

        [System.Xml.Serialization.XmlEnumAttribute("General Surgery")]
        GeneralSurgery,

        [System.Xml.Serialization.XmlEnumAttribute("Email")]
        Email1,
    }
}
