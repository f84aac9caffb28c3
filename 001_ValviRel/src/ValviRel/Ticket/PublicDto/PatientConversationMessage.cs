/*
 * Models a patient conversation message: each message holds a content Type and a typed payload,
 * and the static factories pair each payload with its matching Type. The payload classes form a
 * small hierarchy: every one carries CreatedAt from BasePatientConversationMessage, the SMS, email
 * and NhsApp payloads add a sender id and body through BaseMessageToPatient, and the questionnaire
 * payload adds question/answer pairs. Null payloads are left out of JSON, so the written object
 * shows Type plus whichever payload was set.
 */
using System;
using System.Collections.Immutable;
using System.Text.Json.Serialization;

namespace Valvirel.Ticket.PublicDto
{
    public class PatientConversationMessage
    {
        /// <summary>
        /// Type is always written to JSON, even when every payload is null.
        /// </summary>
        public PatientThreadContentType Type { get;  }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientConversationSms  Sms  { get; }
        
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientConversationEmail Email  { get; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] 
        public PatientConversationNhsAppMessage NhsAppMessage { get; }
        
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientConversationFloreyResponse FloreyQuestionnaireResponse { get; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientConversationTriageRequest PatientInitiatedRequest { get; }
        
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public PatientConversationAppointmentRequest PatientAppointmentRequest { get; }
        
        
        /// <summary>
        /// Each factory sets exactly one payload and its matching Type; PatientAppointmentRequest
        /// has no factory and can only be set through the constructor.
        /// </summary>
        public static PatientConversationMessage FromFloreyResponse(
            PatientConversationFloreyResponse floreyQuestionnaireResponse) => 
            new PatientConversationMessage(
                PatientThreadContentType.UnstructuredQuestionnaire, 
                floreyQuestionnaireResponse: floreyQuestionnaireResponse);
        
        /// <summary>
        /// Builds the payload from the timestamp alone, because a triage request carries nothing
        /// else.
        /// </summary>
        public static PatientConversationMessage FromPatientTriageRequest(DateTimeOffset createdAt) =>
            new PatientConversationMessage(
                PatientThreadContentType.ValvirelWebRequestHelpBecausePatientInitiated, 
                patientInitiatedRequest: new PatientConversationTriageRequest(createdAt));

        /// <summary>
        /// Passes the SMS payload by position as the constructor's second argument, the sms
        /// parameter, whereas the other factories name their payload argument.
        /// </summary>
        public static PatientConversationMessage FromSms(
            string sentByUserId, string messageBody, DateTimeOffset createdAt) =>
            new PatientConversationMessage(
                PatientThreadContentType.Sms,
                new PatientConversationSms(sentByUserId, messageBody, createdAt));
        public static PatientConversationMessage FromEmail(
            string sentByUserId, string messageBody, DateTimeOffset createdAt) =>
            new PatientConversationMessage(
                PatientThreadContentType.PatientEmail,
                email: new PatientConversationEmail(sentByUserId, messageBody, createdAt));

        public static PatientConversationMessage FromNhsAppMessage(
            string sentByUserId, string messageBody, DateTimeOffset createdAt) => 
            new PatientConversationMessage(
                type: PatientThreadContentType.NhsAppMessage,
                nhsAppMessage: new PatientConversationNhsAppMessage(sentByUserId, messageBody, createdAt)
            );

        /// <summary>
        /// The constructor does not check that Type matches the payload or that only one payload is
        /// set; callers who build messages directly must keep the two consistent, or the JSON will
        /// show a Type that disagrees with its payload.
        /// </summary>
        public PatientConversationMessage(PatientThreadContentType type,
            PatientConversationSms sms = null,
            PatientConversationEmail email = null,
            PatientConversationNhsAppMessage nhsAppMessage = null,
            PatientConversationFloreyResponse floreyQuestionnaireResponse = null,
            PatientConversationTriageRequest patientInitiatedRequest = null,
            PatientConversationAppointmentRequest patientAppointmentRequest = null)
        {
            Type = type;
            NhsAppMessage = nhsAppMessage;
            PatientAppointmentRequest = patientAppointmentRequest;
            Sms = sms;
            Email = email;
            FloreyQuestionnaireResponse = floreyQuestionnaireResponse;
            PatientInitiatedRequest = patientInitiatedRequest;
            NhsAppMessage = nhsAppMessage;
        }
    }

    /// <summary>
    /// The SMS, email and NhsApp payloads add no members over BaseMessageToPatient; only their type
    /// tells them apart.
    /// </summary>
    public class PatientConversationSms : BaseMessageToPatient
    {
        public PatientConversationSms(
            string sentByUserId, string messageBody, DateTimeOffset createdAt) : base(sentByUserId, messageBody, createdAt)
        { }
    }
    
    public class PatientConversationEmail : BaseMessageToPatient
    {
        public PatientConversationEmail(
            string sentByUserId, string messageBody, DateTimeOffset createdAt) : base(sentByUserId, messageBody, createdAt)
        { }
    }
    
    public class PatientConversationNhsAppMessage : BaseMessageToPatient
    {
        public PatientConversationNhsAppMessage(string sentByUserId, string messageBody, DateTimeOffset createdAt) : base(sentByUserId, messageBody, createdAt)
        { }
    }

    /// <summary>
    /// Holds the sender's user id and the message body shared by the SMS, email and NhsApp
    /// payloads, on top of CreatedAt.
    /// </summary>
    public abstract class BaseMessageToPatient : BasePatientConversationMessage
    {
        protected BaseMessageToPatient(
            string sentByUserId, string messageBody, DateTimeOffset createdAt) : base(createdAt)
        {
            SentByUserId = sentByUserId;
            MessageBody = messageBody;
        }

        public string SentByUserId { get; }
        public string MessageBody { get; }
    }
    
    /// <summary>
    /// Triage request and appointment request payloads carry only CreatedAt.
    /// </summary>
    public class PatientConversationTriageRequest : BasePatientConversationMessage
    {
        public PatientConversationTriageRequest(DateTimeOffset createdAt) : base(createdAt)
        {
        }
    }

    public class PatientConversationAppointmentRequest : BasePatientConversationMessage
    {
        public PatientConversationAppointmentRequest(DateTimeOffset createdAt) : base(createdAt)
        {
        }
    }


    public class PatientConversationFloreyResponse : BasePatientConversationMessage
    {
        /// <summary>
        /// Responses is nullable, so a null list stays distinct from an empty one; readers should
        /// check HasValue before they enumerate it.
        /// </summary>
        public PatientConversationFloreyResponse(ImmutableArray<FloreyResponse>? responses, DateTimeOffset createdAt) : base(createdAt)
        {
            Responses = responses;
        }
        public ImmutableArray<FloreyResponse>? Responses { get; }
    }
    /// <summary>
    /// One question and its answer text, both set at construction.
    /// </summary>
    public class FloreyResponse
    {
        public FloreyResponse(string question, string answer)
        {
            Question = question;
            Answer = answer;
        }

        public string Question { get; }
        public string Answer { get; }
    }

    /// <summary>
    /// Root of every payload; CreatedAt is set once in the constructor.
    /// </summary>
    public abstract class BasePatientConversationMessage
    {
        protected BasePatientConversationMessage(DateTimeOffset createdAt)
        {
            CreatedAt = createdAt;
        }

        public DateTimeOffset CreatedAt { get; }
    }
}
