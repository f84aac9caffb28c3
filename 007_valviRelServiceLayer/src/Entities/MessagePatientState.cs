/*
 * Immutable snapshot of the state behind messaging one patient. It holds contact details, the
 * delivery choice, consent, per-feature states for messages, Florey, video consult and
 * self-booking, the active workflow and two send flags. It exposes the same calling name, SMS
 * number and email address as PatientAdviceDetails, next to the values it started with. Every
 * value is copied from the constructor, so any change means building a new instance.
 */
namespace valviRel.ServiceLayer.Entities
{
    public class MessagePatientState : IPatientDetails
    {
        public MessagePatientState(
            string callingName,
            string smsNumber,
            string emailAddress,
            PatientAdviceMessageDelivery messageDelivery,
            CommunicationConsent communicationConsent,
            PatientMessagesState messagesState,
            PatientFloreyState floreyState,
            PatientVideoConsultState videoConsultState,
            PatientSelfBookState patientSelfBookState,
            ActiveWorkflow activeWorkflow,
            string initialSMSNumber,
            string initialEmailAddress,
            bool isSendInProgress,
            bool saveToRecordOnSend)
        {
            CallingName = callingName;
            SMSNumber = smsNumber;
            EmailAddress = emailAddress;

            MessageDelivery = messageDelivery;

            CommunicationConsent = communicationConsent;
            MessagesState = messagesState;

            FloreyState = floreyState;

            VideoConsultState = videoConsultState;

            // The patientSelfBookState argument is exposed under the name BookingLinkState.
            BookingLinkState = patientSelfBookState;

            ActiveWorkflow = activeWorkflow;

            // The initial SMS number and email address are kept beside the current ones, and
            // nothing in this class compares the two.
            InitialSMSNumber = initialSMSNumber;
            InitialEmailAddress = initialEmailAddress;

            // Both flags are fixed for the life of the instance, so starting or finishing a send
            // needs a new state object.
            IsSendInProgress = isSendInProgress;

            SaveToRecordOnSend = saveToRecordOnSend;
        }

        public string CallingName { get; }

        public string SMSNumber { get; }
        public string InitialSMSNumber { get; }
        public string EmailAddress { get; }
        public string InitialEmailAddress { get; }

        public PatientAdviceMessageDelivery MessageDelivery { get; }
        public CommunicationConsent CommunicationConsent { get; }
        public PatientMessagesState MessagesState { get; }
        public PatientFloreyState FloreyState { get; }
        public PatientVideoConsultState VideoConsultState { get; }
        public PatientSelfBookState BookingLinkState { get; }
        
        public ActiveWorkflow ActiveWorkflow { get; }
        public bool IsSendInProgress { get; }

        public bool SaveToRecordOnSend { get; }
    }
}
