/*
 * Builds the request DTOs used to message a patient. GetPopulatePatientDetails first has
 * PatientDemographicMapper fill the demographic fields of a new request of the chosen type. It
 * then adds organisation, ticket, assignee and contact details taken from the current advice
 * status.
 */
using System.Collections.Immutable;
using valviRel.Domain;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Services.PatientThreadService;
using Valvirel.Ticket.PublicDto;
using TicketIdentity = valviRel.ServiceLayer.Entities.TicketIdentity;
using PatientAdviceMessageDelivery = valviRel.Domain.PatientAdviceMessageDelivery;

namespace valviRel.ServiceLayer.Services
{
    public static class MessagePatientRequestMapper
    {
        /// <summary>
        /// The generic constraint lets one method serve any request type derived from
        /// PatientDetailsRequest, such as the self-book and video consult requests.
        /// </summary>
        public static T GetPopulatePatientDetails<T>(
            OrganisationIdentity organisation,
            PatientAdviceStatus status,
            IPatientDemographics demographics,
            TicketIdentity ticketIdentity,
            PatientThreadAssignee? assignee,
            bool trySendViaNhsApp
        ) where T : PatientDetailsRequest, new()
        {
            var populate = PatientDemographicMapper.MapDemographicsDto<T>(demographics);

            populate.ValviRelOrgId = organisation.ValviRelId;
            populate.TicketIdentity = ticketIdentity.ToTicketIdentityDto();
            populate.Assignee = assignee;
            // Only the contact that matches the chosen delivery channel is copied, so the request
            // never carries both. For example, with Email delivery MobileNumber stays null and
            // EmailAddress takes status.EmailAddress.
            populate.MobileNumber = status.MessageDelivery == PatientAdviceMessageDelivery.Sms
                ? status.SMSNumber
                : null;
            populate.EmailAddress = status.MessageDelivery == PatientAdviceMessageDelivery.Email
                ? status.EmailAddress
                : null;
            populate.PatientName = status.PatientName;
            populate.TrySendViaNhsApp = trySendViaNhsApp;

            return populate;
        }
    }
    
    public static class PatientDemographicMapper
    {
        public static T MapDemographicsDto<T>(IPatientDemographics demographics)
            where T : PatientDemographicDetails, new()
        {
            // Creates a fresh instance per call; DemographicMobileNumber is null when the patient
            // has no contact record.
            return new T
            {
                PatientExternalIds = demographics.PatientIdentity.ToPatientExternalIdListDto(),
                Names = MapDemographicNames(demographics),
                DateOfBirth = demographics.DateOfBirth,
                Gender = demographics.Gender.ToString(),
                DemographicMobileNumber = demographics.Contact?.GetMobilePhoneNumber()
            };
        }

        /// <summary>
        /// Always returns exactly two entries, the usual name first and the nickname second, each
        /// keeping its prefix, given and family parts as they are.
        /// </summary>
        public static ImmutableArray<PatientName> MapDemographicNames(IPatientDemographicsBasic demographics)
        {
            var usualName = demographics.PatientName.Usual;
            var nickname = demographics.PatientName.Nickname;

            return ImmutableArray.Create(
                PatientName.Create(PatientNameUse.Usual, usualName.Prefix, usualName.Given, usualName.Family),
                PatientName.Create(PatientNameUse.Nickname, nickname.Prefix, nickname.Given, nickname.Family)
            );
        }
    }
}
