/*
 * Payload carrying the text being composed, the patient's demographics and the contact method;
 * unlike the other payload types, its properties have public setters, so a built instance can
 * still be changed.
 */
using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound
{
    public class SubscribeComposeMessageContentResponse
    {
        public SubscribeComposeMessageContentResponse(string messageContent, PatientDemographics patientDemographics, ComposeMessageContentContactMethod contactMethod)
        {
            MessageContent = messageContent;
            PatientDemographics = patientDemographics;
            ContactMethod = contactMethod;
        }
        
        public string MessageContent { get; set; }
        public PatientDemographics PatientDemographics { get; set; }
        
        public ComposeMessageContentContactMethod ContactMethod { get; set; }
    }
}
