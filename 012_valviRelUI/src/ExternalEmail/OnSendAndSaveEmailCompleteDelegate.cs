using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.ExternalEmail;

// Communicate the bits of state we need down from the send email dialog so that we can pass
// this data to the analytics API endpoint
public delegate void OnSendAndSaveEmailCompleteDelegate(
    PatientThreadPatient patient,
    string caseReference,
    EmailContact selectedContact,
    string emailAddress,
    bool? saveSuccess,
    bool isTestFlow);
