/*
 * Static helpers that turn service-layer patient-thread and ticket values into their shared DTO
 * forms. BuildUpdatedPatientThreadPatient packs an external identity and basic demographics into
 * an update payload. GetPatientThreadItemFromType reads a transport item's type tag and returns
 * the one payload property that tag names. GenerateMessageSignOff supplies a default sign-off.
 * ToTicketIdentityDto relies on _MapTicketType, and both give null when a ticket type has no
 * shared equivalent. No state is kept between calls, and the only side effect is error logging
 * through the static Serilog Log.
 */
using System;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using Valvirel.Ticket.PublicDto;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.Shared.MedicalRecord;
using Serilog;
using IPatientDemographicsBasic = valviRel.Shared.MedicalRecord.IPatientDemographicsBasic;
using Task = System.Threading.Tasks.Task;
using TicketIdentity = Valvirel.Ticket.PublicDto.TicketIdentity;
using PatientThreadContentType = Valvirel.Ticket.PublicDto.PatientThreadContentType;

namespace valviRel.ServiceLayer.Services.PatientThreadService
{
    public static class PatientThreadHelpers
    {
        /// <summary>
        /// The payload stores Gender as the string form of demographics.Gender. A missing date of
        /// birth stays null. Names are built by PatientDemographicMapper. A null demographics
        /// argument is dereferenced at once, so it is not tolerated.
        /// </summary>
        public static UpdatePatientsPatient BuildUpdatedPatientThreadPatient(PatientExternalIdentityDto externalIdentity, IPatientDemographicsBasic demographics) =>
            new UpdatePatientsPatient
            {
                PatientExternalIdentity = externalIdentity,
                Gender = demographics.Gender.ToString(),
                DateOfBirth = demographics.DateOfBirth ?? (DateTimeOffset?)null,
                Names = PatientDemographicMapper.MapDemographicNames(demographics)
            };

        /// <summary>
        /// An extension method that returns only the payload property matching ti.Type and ignores
        /// the other payload properties.
        /// </summary>
        public static IPatientThreadTransportItem GetPatientThreadItemFromType(this PatientThreadItemTransport ti)
        {
            // The null-conditional makes a null ti give a null type, which matches no case. It
            // then falls through to the error log and returns null instead of throwing.
            switch (ti?.Type)
            {
                case PatientThreadContentType.Sms:
                    return ti.Sms;
                case PatientThreadContentType.Note:
                    return ti.Note;
                case PatientThreadContentType.SmsLinkNote:
                    return ti.SmsLinkNote;
                case PatientThreadContentType.PatientEmail:
                    return ti.PatientEmail;
                case PatientThreadContentType.NhsAppMessage:
                    return ti.NhsAppMessage;
                case PatientThreadContentType.PatientEmailLinkNote:
                    return ti.PatientEmailLinkNote;
                case PatientThreadContentType.NhsAppMessageLinkNote:
                    return ti.NhsAppMessageLinkNote;
                case PatientThreadContentType.FloreyResponseNote:
                    return ti.FloreyResponseNote;
                case PatientThreadContentType.TicketStateChangeNote:
                    return ti.TicketStateChangeNote;
                case PatientThreadContentType.PatientThreadTriageRequestNote:
                    return ti.PatientThreadTriageRequestNote;
                case PatientThreadContentType.PatientThreadPatientAppointmentRequestNote:
                    return ti.PatientThreadPatientAppointmentRequestNote;
                case PatientThreadContentType.GenericNote:
                    return ti.GenericNote;
                case PatientThreadContentType.ConversationLabel:
                    return ti.ConversationLabel;
                // Returns null without logging, unlike the fall-through below, so this known type
                // does not raise an error entry.
                case PatientThreadContentType.GenericHealthcareEmail:
                    // This content type is not supported in the desktop (where users may be subscribed) 
                    // and used when fetching the ticket thread.
                    return null;
            }

            // Reached for any type not listed above, and for a null item. Both are logged as
            // errors before null is returned.
            Log.Error("Map GetPatientThreadItemFromType: type {type}", ti?.Type);

            return null;
        }
        
        /// <summary>
        /// The user is read only on the default path. With a blank signOff and a preferred name of
        /// P, the result is "Thanks, P". Any other signOff is returned exactly as given, with no
        /// trimming.
        /// </summary>
        public static string GenerateMessageSignOff(UserIdentity user, string signOff)
        {
            if (signOff.IsNullEmptyOrWhiteSpace())
            {
                return $"Thanks, {user.GetPreferredName()}";
            }

            return signOff;
        }
        
        /// <summary>
        /// Returns null when the ticket type has no shared equivalent, so callers must handle a
        /// null result.
        /// </summary>
        /// <summary>
        /// The conversation id analytics report, "type : id", as for the server's identity.
        /// </summary>
        public static string GetConversationId(this valviRel.ServiceLayer.Entities.TicketIdentity ticketIdentity)
            => ticketIdentity.ToString();

        /// <summary>
        /// The server's name for a contact list order.
        /// </summary>
        public static Valvirel.ClinicianMessaging.PublicDto.ContactSortParam ToDto(this valviRel.ServiceLayer.Entities.ClinicianMessaging.ContactSortDirection direction)
            => direction switch
            {
                valviRel.ServiceLayer.Entities.ClinicianMessaging.ContactSortDirection.MessageFrequency => Valvirel.ClinicianMessaging.PublicDto.ContactSortParam.MessageFrequency,
                valviRel.ServiceLayer.Entities.ClinicianMessaging.ContactSortDirection.Distance => Valvirel.ClinicianMessaging.PublicDto.ContactSortParam.Distance,
                valviRel.ServiceLayer.Entities.ClinicianMessaging.ContactSortDirection.RecentlyContacted => Valvirel.ClinicianMessaging.PublicDto.ContactSortParam.RecentlyContacted,
                _ => Valvirel.ClinicianMessaging.PublicDto.ContactSortParam.Alphabetical
            };

        /// <summary>
        /// Returns null whenever _MapTicketType does, so callers must check the result.
        /// logForLocalTicketType defaults to true. Passing false silences only the Local case, not
        /// None or unknown types.
        /// </summary>
        public static TicketIdentity ToTicketIdentityDto(
            this valviRel.ServiceLayer.Entities.TicketIdentity ticketIdentity,
            bool logForLocalTicketType = true)
        {
            var ticketIdentityType = _MapTicketType(ticketIdentity.Type, logForLocalTicketType);

            // This check must come before ticketIdentityType.Value, which would throw on a null
            // nullable.
            if (ticketIdentityType is null)
            {
                return null;
            }

            // Id is carried over unchanged; only the type is translated.
            return new TicketIdentity
            {
                Id = ticketIdentity.Id,
                Type = ticketIdentityType.Value
            };
        }
        
        /// <summary>
        /// Six entity types map one-to-one onto TicketIdentityType. Every other value yields null.
        /// </summary>
        private static TicketIdentityType? _MapTicketType(valviRel.ServiceLayer.Entities.TicketIdentity.IdentityType type, 
            bool logForLocalTicketType)
        {
            switch (type)
            {
                case valviRel.ServiceLayer.Entities.TicketIdentity.IdentityType.SMS:
                    return TicketIdentityType.Sms;
                case valviRel.ServiceLayer.Entities.TicketIdentity.IdentityType.Note:
                    return TicketIdentityType.Note;
                case valviRel.ServiceLayer.Entities.TicketIdentity.IdentityType.HealthcareEmail:
                    return TicketIdentityType.HealthcareEmail;
                case valviRel.ServiceLayer.Entities.TicketIdentity.IdentityType.PatientEmail:
                    return TicketIdentityType.PatientEmail;
                case valviRel.ServiceLayer.Entities.TicketIdentity.IdentityType.NhsAppMessage:
                    return TicketIdentityType.NhsAppMessage;
                case valviRel.ServiceLayer.Entities.TicketIdentity.IdentityType.Conversation:
                    return TicketIdentityType.Conversation;
                // Local identities never get a shared type. The flag decides only whether this
                // case is logged.
                case valviRel.ServiceLayer.Entities.TicketIdentity.IdentityType.Local:
                {
                    if (logForLocalTicketType)
                    {
                        Log.Error("Patient Thread: Map ticket Identity type to shared: {type}",
                            type);
                    }

                    return null;
                }
                // None and any value outside the listed members are always logged, whatever the
                // flag says, and then produce null.
                case valviRel.ServiceLayer.Entities.TicketIdentity.IdentityType.None:
                default:
                    Log.Error("Patient Thread: Map ticket Identity type to shared: {type}",
                        type);

                    return null;
            }
        }
    }
}
