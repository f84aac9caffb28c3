/*
 * Converts shared and domain objects into service-layer entities and back: patient demographics
 * into PatientInfo, several kinds of message template into template entities, assignees, provider
 * state changes into displayable status entities, and search parameter entities into domain search
 * parameters. The class holds no mutable state; its one field is a fixed set of SNOMED code
 * strings, read only when a multi-message template is mapped. Both guarded patient mappers go
 * through _MapPatient, which swaps missing names and contacts for their Empty instances. A state
 * change sends one MessageType through two parallel switches: one picks the status text and help
 * action, the other the helper text.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.Domain;
using valviRel.ServiceLayer.Entities;
using valviRel.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.MedicalRecord;
using valviRel.Shared.Patient;
using Serilog;
using static valviRel.Shared.Patient.PatientIdentity;
using SearchType = valviRel.ServiceLayer.Entities.SearchType;

namespace valviRel.ServiceLayer.Services
{
    public static class DomainMapper
    {
        /// <summary>
        /// Reads Contact through a null-conditional, so a null patient reaches _MapPatient with
        /// null contact details and yields null instead of throwing.
        /// </summary>
        public static PatientInfo MapPatient(IPatientDemographics patient)
        {
            var contact = patient?.Contact;

            return _MapPatient(patient, contact);
        }

        /// <summary>
        /// Passes null contact details, so _MapPatient substitutes ContactDetails.Empty and the
        /// address comes from that empty instance.
        /// </summary>
        public static PatientInfo MapPatientWithoutContactDetails(IPatientDemographicsBasic patient) => _MapPatient(patient, null);

        /// <summary>
        /// Shared builder for both guarded patient mappers. A null patient returns null. Otherwise
        /// a missing name or contact falls back to its Empty instance, so the property reads below
        /// never dereference null. The contact supplies only the address.
        /// </summary>
        private static PatientInfo _MapPatient(IPatientDemographicsBasic patient, ContactDetails contactDetails)
        {
            if (patient == null)
            {
                return null;
            }

            var name = patient.PatientName ?? NameData.Empty;
            var contact = contactDetails ?? ContactDetails.Empty;

            // A null date of birth becomes DateOfBirthData.Unknown rather than a null field.
            var dob = MapDateOfBirthData(patient.DateOfBirth);

            return new PatientInfo(
                patient.PatientIdentity,
                name.Title,
                name.FirstNames,
                name.Surname,
                name.FullName,
                name.CallingName,
                patient.Gender,
                dob,
                contact.Address
            );
        }
        
        /// <summary>
        /// Unlike _MapPatient, this mapper does no null checks: the patient and its PatientName
        /// must both be non-null. The address is read from the demographics object itself rather
        /// than from contact details.
        /// </summary>
        public static PatientInfo MapPatientInfo(Shared.MedicalRecord.PatientDemographicsBasic patient)
        {
            var name = patient.PatientName;

            var dob = MapDateOfBirthData(patient.DateOfBirth);

            return new PatientInfo(
                patient.PatientIdentity,
                name.Title,
                name.FirstNames,
                name.Surname,
                name.FullName,
                name.CallingName,
                patient.Gender,
                dob,
                patient.Address
            );
        }

        /// <summary>
        /// Null maps to DateOfBirthData.Unknown, and a value goes through DateOfBirthData.From;
        /// both patient paths use this.
        /// </summary>
        public static DateOfBirthData MapDateOfBirthData(DateTime? dateOfBirth) =>
            dateOfBirth.HasValue
                ? DateOfBirthData.From(dateOfBirth.Value)
                : DateOfBirthData.Unknown;

        /// <summary>
        /// Keeps the template's own source, converted by the private enum ToEntities below, whereas
        /// the Florey and multi-message mappers set a fixed or collapsed source.
        /// </summary>
        public static MessageTemplate ToEntities(this IMessageTemplate messageTemplates)
        {
            return _MapMessageTemplate(messageTemplates);
        }

        /// <summary>
        /// Produces only the multi-message entity with id and title; path and codes are not
        /// carried. ToTemplateEntities gives the full MessageTemplate shape instead.
        /// </summary>
        public static Entities.MultiMessageTemplate ToEntities(this Domain.MultiMessageTemplate multiMessageTemplate)
        {
            return new Entities.MultiMessageTemplate(multiMessageTemplate.Id, multiMessageTemplate.Title);
        }

        /// <summary>
        /// See _MapMessageTemplateFromMultiMessage for the fixed child source and the self-book
        /// flag.
        /// </summary>
        public static MessageTemplate ToTemplateEntities(this Domain.MultiMessageTemplate multiMessageTemplate)
        {
            return _MapMessageTemplateFromMultiMessage(multiMessageTemplate);
        }

        /// <summary>
        /// Builds the Florey-specific entity, which also carries the default user group.
        /// _MapFloreySource collapses the source to two values, and the availability enum is cast
        /// onto FloreyTemplate.FloreyAvailabilityState.
        /// </summary>
        public static FloreyTemplate ToEntities(this FloreyMessageTemplate floreyTemplate)
        {
            return new FloreyTemplate(
                floreyTemplate.Id,
                floreyTemplate.Title,
                floreyTemplate.Path.ToEntities(),
                floreyTemplate.FloreyAvailability.CastEnumDirect<FloreyTemplate.FloreyAvailabilityState>(),
                _MapFloreySource(floreyTemplate.Source),
                floreyTemplate.DefaultUserGroupId);
        }

        /// <summary>
        /// Same template as a generic MessageTemplate without DefaultUserGroupId. This constructor
        /// takes the source before the path, the reverse of FloreyTemplate's argument order.
        /// </summary>
        public static MessageTemplate ToTemplateEntities(this FloreyMessageTemplate floreyTemplate)
        {
            return new MessageTemplate(
                floreyTemplate.Id,
                floreyTemplate.Title,
                _MapFloreySource(floreyTemplate.Source),
                floreyTemplate.Path.ToEntities(),
                floreyTemplate.FloreyAvailability.CastEnumDirect<FloreyTemplate.FloreyAvailabilityState>());
        }

        /// <summary>
        /// An organisation source is kept as CustomOrganisationFlorey. Every other source, including non-Florey ones,
        /// becomes Florey.
        /// </summary>
        private static MessageTemplate.MessageTemplateSource _MapFloreySource(MessageTemplateSource source)
        {
            return source == MessageTemplateSource.Organisation
                ? MessageTemplate.MessageTemplateSource.CustomOrganisationFlorey
                : MessageTemplate.MessageTemplateSource.Florey;
        }

        /// <summary>
        /// Maps each local template through _MapMessageTemplate via the method-group selector, so
        /// every element keeps its own source value.
        /// </summary>
        public static ImmutableArray<MessageTemplate> MapMessageTemplates(ImmutableArray<LocalMessageTemplate> messageTemplates)
        {
            return messageTemplates.ToImmutableArray(_MapMessageTemplate);
        }

        /// <summary>
        /// Shared by ToEntities and MapMessageTemplates. The hasSelfBookTemplateSnomed argument is
        /// not passed here; within this class only _MapMessageTemplateFromMultiMessage sets it.
        /// </summary>
        private static MessageTemplate _MapMessageTemplate(IMessageTemplate messageTemplate) =>
            new MessageTemplate(
                messageTemplate.Id,
                messageTemplate.Title,
                messageTemplate.Source.ToEntities(),
                messageTemplate.Path.ToEntities());
        
        
        /// <summary>
        /// The source is ChildMessageTemplate whatever the domain object holds, and the self-book
        /// flag comes from scanning its medical codes.
        /// </summary>
        private static MessageTemplate _MapMessageTemplateFromMultiMessage(Domain.MultiMessageTemplate messageTemplate) =>
            new MessageTemplate(
                messageTemplate.Id,
                messageTemplate.Title,
                MessageTemplate.MessageTemplateSource.ChildMessageTemplate,
                messageTemplate.Path.ToEntities(),
                hasSelfBookTemplateSnomed: _MapHasSelfBookTemplateSnomed(messageTemplate.Codes)
                );
        
        /// <summary>
        /// True when at least one code is in the SNOMED scheme and its code string is in
        /// _selfBookTemplateSnomedCodes. For example, codes [(SNOMED, "777791000000102"), (another
        /// scheme, "836461000000103")] give true through the first entry; the second entry is
        /// ignored because of its scheme. An empty array gives false.
        /// </summary>
        private static bool _MapHasSelfBookTemplateSnomed(ImmutableArray<MedicalCodeIdentity> messageTemplateCodes)
        {
            return messageTemplateCodes.Where(x => x.CodeScheme == Scheme.SNOMED).Any(x => _selfBookTemplateSnomedCodes.Contains(x.Code));
        }

        /// <summary>
        /// Private enum conversion for template sources. Unlike _MapFloreySource, it does not
        /// collapse values; it hands each source to CastEnumDirect.
        /// </summary>
        private static MessageTemplate.MessageTemplateSource ToEntities(this MessageTemplateSource source)
        {
            return source.CastEnumDirect<MessageTemplate.MessageTemplateSource>();
        }

        /// <summary>
        /// Keeps only each folder's Name, building one entity folder per domain folder.
        /// </summary>
        public static Entities.MessageTemplatePath ToEntities(this Shared.Classes.MessageTemplatePath path)
        {
            return new Entities.MessageTemplatePath(
                path.Folders.ToImmutableArray(
                    x => new Entities.MessageTemplateFolder(x.Name)));
        }

        /// <summary>
        /// Null stays null. A null UserId makes a group assignee from UserGroupId. Whenever UserId
        /// is set, a user assignee is made, even if a group id is also present.
        /// </summary>
        public static Entities.Assignee ToEntities(this Domain.Assignee assignee)
        {
            if (assignee == null)
                return null;
            else if (assignee.UserId == null)
                return Entities.Assignee.FromUserGroup(assignee.UserGroupId);
            else
                return Entities.Assignee.FromUser(assignee.UserId);
        }

        /// <summary>
        /// Both text lookups switch on the same MessageType. For a value listed in neither switch,
        /// _MapMessageType logs and returns a generic message, and then _MapHelperTextType throws
        /// ArgumentOutOfRangeException, so this call fails.
        /// </summary>
        public static Entities.ProviderStateChange MapStateChange(Domain.ProviderStateChange change)
        {
            var connectionType = change.ConnectionType.CastEnumDirect<Entities.ConnectionType>();
            var patientIdentity = change.PatientIdentity;
            var messageTypeAndHelpActionTuple = _MapMessageType(change.MessageType);
            var helperText = _MapHelperTextType(change.MessageType);
            var message = messageTypeAndHelpActionTuple.Item1;
            // The argument order matters: status message, then helper text, then patient identity,
            // then the help action taken from Item2.
            return new Entities.ProviderStateChange(connectionType, message, helperText, patientIdentity, messageTypeAndHelpActionTuple.Item2);
        }

        /// <summary>
        /// Returns the status message with an optional help action. A null action means the status
        /// has no troubleshooting link. None returns an empty message,
        /// so nothing is shown.
        /// </summary>
        private static (string, HelpAction) _MapMessageType(MessageType changeMessageType)
        {
            // Several cases share one message. For example, the three loading types all show
            // "Loading...", and their different detail comes only from _MapHelperTextType.
            switch (changeMessageType)
            {
                case MessageType.None:
                    return (string.Empty, null);

                case MessageType.Connected:
                    return ("Connected", null);

                case MessageType.Connecting:
                    return ("Connecting...", null);

                case MessageType.LoadingUser:
                case MessageType.LoadingOrganisation:
                case MessageType.LoadingCurrentPatient:
                    return ("Loading...", null);

                case MessageType.ALTATECIsLoading:
                    return ("ALTATEC Web is loading...", null);

                case MessageType.NoPatientSelected:
                    return ("No patient selected", null);

                case MessageType.ChangeSettings:
                    return ("Changing settings...", null);

                case MessageType.ALTATECIsLocked:
                    return ("We noticed ALTATEC Web is locked", null);

                case MessageType.NotLoggedInToAltatec:
                    return ("We noticed you're not logged into ALTATEC Web", null);

                // These four cases share one message and the troubleshooting action, though
                // UnknownError alone gets its own helper text.
                case MessageType.UnknownError:
                case MessageType.SameWindowsUserIpmSessionAlreadyRunning:
                case MessageType.AnotherWindowsUserIpmSessionAlreadyRunning:
                case MessageType.CannotConnectToAltatecRunningAdmin:
                    return ("Something went wrong with ALTATEC", TroubleshootingAction.Instance);

                case MessageType.AccessDeniedToAPI:
                case MessageType.NoAccessToGPTOObject:
                    return ("Looks like you don't have access to do that in ALTATEC", TroubleshootingAction.Instance);

                case MessageType.PatientNotFound:
                    return ("We couldn't find that patient", null);

                case MessageType.IncorrectDateFormat:
                    return ("You need to update your system date format to UK format", null);

                case MessageType.RegisterFailedCheckEMAS:
                    return ("You need to activate yourself in EMAS", EmasGuideAction.Instance);

                case MessageType.AccessDisabled:
                    return ("You need to be approved in your Organisation", null);

                case MessageType.OfflineMode:
                    return ("ALTATEC has been launched in Administrator mode", null);

                case MessageType.GetMedicalRecordMissingNHSNumber:
                    return ("Cannot get Medical Record for patient without an NHSNumber", null);

                case MessageType.GetAttachmentsMissingNHSNumber:
                    return ("Cannot get Attachments for patient without an NHSNumber", null);

                case MessageType.UserAccessDeniedToAPI:
                    return ("Looks like your ALTATEC User account doesn't have permission to access this integration in ALTATEC", null);

                // Nine connection failures collapse to the same message and troubleshooting
                // action. The helper text switch tells most of them apart, while TechnicalError
                // and the could-not-connect case get empty helper text.
                case MessageType.OpenAltatecWeb:
                case MessageType.PleaseRestartAltatecWeb:
                case MessageType.TechnicalError:
                case MessageType.PreviousInstanceALTATEC:
                case MessageType.ALTATECReinstall:
                case MessageType.CouldNotConnectToALTATEC:
                case MessageType.EnterCDB:
                case MessageType.ALTATECNotResponding:
                case MessageType.RestartChainContactSupport:
                    return ("We couldn't connect to ALTATEC Web", TroubleshootingAction.Instance);

                case MessageType.SystmOneNotOpen:
                    return ("We noticed SystmOne is not open", TroubleshootingAction.Instance);

                case MessageType.SystmOneOtherUserHasOpen:
                    return ("SystmOne is open for another Windows User", TroubleshootingAction.Instance);

                // SystmOneWaitingLogin is shown as the not-logged-in state.
                case MessageType.SystmOneWaitingLogin:
                    return ("We noticed you're not logged into SystmOne", null);

                // Same wording as the next group but with no help action; its guidance comes
                // instead from helper text asking to log out other Windows users.
                case MessageType.SystmOneCannotConnectToCurrentInstance:
                    return ("We couldn't connect to SystmOne", null);

                case MessageType.CouldNotConnectToSystmOne:
                case MessageType.SystmOneAPIBlockedByUser:
                case MessageType.SystmOneAPIApprovalDismissedByUser:
                    return ("We couldn't connect to SystmOne", TroubleshootingAction.Instance);

                // Both API key cases show the same message with no action and empty helper text.
                case MessageType.SystmOneMissingApiKey:
                case MessageType.SystmOneUnknownApiKey:
                    return ("We couldn't connect to SystmOne - missing Api Key", null);

                case MessageType.SystmOneApiUserLoginFailed:
                case MessageType.SystmOneApiUserLogoutFailed:
                case MessageType.SystmOneAPIError:
                    return ("Oh no! Something went wrong with SystmOne!", TroubleshootingAction.Instance);

                case MessageType.SystmOneGetAttachmentFailedToGetTempPath:
                    return ("We couldn't get that attachment", null);

                case MessageType.VisionError:
                    return ("Oh no! Something went wrong with Vision!", null);

                case MessageType.VisionMissingApiKey:
                    return ("We couldn't connect to Vision - missing Api Keys", null);

                case MessageType.VisionLoginError:
                    return ("We couldn't log in to Vision - possibly incorrect region", null);

                case MessageType.NoSupportedAPIsAvailable:
                    return ("No medical record system found", null);

                // An unlisted value still produces a generic message after its type is logged,
                // rather than throwing here.
                default:
                    Log.Error("Unexpected message type for help action {type}", changeMessageType);
                    return ("Oh no! Something went wrong!", null);
            }
        }

        /// <summary>
        /// Returns the second line of guidance for the same MessageType used in _MapMessageType;
        /// string.Empty means no extra guidance beyond the status message.
        /// </summary>
        private static string _MapHelperTextType(MessageType messageType)
        {
            switch (messageType)
            {
                case MessageType.None:
                case MessageType.Connected:
                case MessageType.Connecting:
                case MessageType.ChangeSettings:
                    return string.Empty;

                case MessageType.ALTATECIsLoading:
                    return "Please wait";

                case MessageType.LoadingUser:
                    return "Getting User";

                case MessageType.LoadingOrganisation:
                    return "Getting Organisation";

                case MessageType.LoadingCurrentPatient:
                    return "Getting Current Patient";

                case MessageType.ALTATECIsLocked:
                    return "Please unlock ALTATEC";

                case MessageType.NotLoggedInToAltatec:
                    return "Please ensure that ALTATEC Web is open and that you are logged in, Valvirel Desktop will then connect";

                case MessageType.OpenAltatecWeb:
                    return "Please open ALTATEC Web. Valvirel Desktop will try to connect automatically";

                case MessageType.EnterCDB:
                    return "Enter Altatec CDB in settings";

                case MessageType.CannotConnectToAltatecRunningAdmin:
                case MessageType.AccessDeniedToAPI:
                case MessageType.GetMedicalRecordMissingNHSNumber:
                case MessageType.GetAttachmentsMissingNHSNumber:
                    // Four cases share this support guidance, among them both missing-number
                    // cases.
                    return "Please contact support@desktop-help.example to get this ALTATEC Web call enabled";

                case MessageType.PleaseRestartAltatecWeb:
                case MessageType.OfflineMode:
                    return "Please restart ALTATEC Web";

                case MessageType.PreviousInstanceALTATEC:
                    return "A previous instance of ALTATEC was open when the current was started and so no connections can be made";

                case MessageType.ALTATECNotResponding:
                    return "ALTATEC has encountered an error and is not responding";

                case MessageType.ALTATECReinstall:
                    return "Please contact Valvirel as ALTATEC may need to be re-installed";

                case MessageType.RegisterFailedCheckEMAS:
                    return "Please enable Valvirel Desktop and user in EMAS Manager";

                case MessageType.UserAccessDeniedToAPI:
                    return "Your ALTATEC user account does not support this integration. Please update your ALTATEC user permissions.";

                case MessageType.RestartChainContactSupport:
                    return "Please restart Valvirel Desktop. If this error continues contact support";

                case MessageType.UnknownError:
                    return "Something unexpected went wrong. We've logged the error but please submit a bug for this. If the problem continues please restart Valvirel Desktop";

                // These types have a status message but no helper text. The later groups that
                // return string.Empty give the same outcome, only split by system.
                case MessageType.NoPatientSelected:
                case MessageType.SameWindowsUserIpmSessionAlreadyRunning:
                case MessageType.AnotherWindowsUserIpmSessionAlreadyRunning:
                case MessageType.NoAccessToGPTOObject:
                case MessageType.CouldNotConnectToALTATEC:
                case MessageType.PatientNotFound:
                case MessageType.IncorrectDateFormat:
                case MessageType.TechnicalError:
                case MessageType.AccessDisabled:
                    return string.Empty;

                case MessageType.SystmOneApiUserLoginFailed:
                case MessageType.SystmOneApiUserLogoutFailed:
                case MessageType.SystmOneUnknownApiKey:
                case MessageType.SystmOneMissingApiKey:
                    return string.Empty;

                case MessageType.SystmOneCannotConnectToCurrentInstance:
                    return "Please log-out all other Windows Users or restart your computer";

                case MessageType.SystmOneOtherUserHasOpen:
                    return "Please log-out all other Windows Users or restart your computer";

                case MessageType.SystmOneNotOpen:
                case MessageType.SystmOneWaitingLogin:
                    return "Please ensure that SystmOne is open and that you are logged in, Valvirel Desktop will then connect";

                case MessageType.SystmOneAPIBlockedByUser:
                    return "Please unblock Valvirel in SystmOne";

                case MessageType.SystmOneAPIApprovalDismissedByUser:
                case MessageType.CouldNotConnectToSystmOne:
                    return "Please approve Valvirel in SystmOne";

                case MessageType.SystmOneAPIError:
                    return string.Empty;

                case MessageType.SystmOneGetAttachmentFailedToGetTempPath:
                    return string.Empty;

                case MessageType.VisionError:
                case MessageType.VisionMissingApiKey:
                case MessageType.VisionLoginError:
                    return string.Empty;

                case MessageType.NoSupportedAPIsAvailable:
                    return "Please ensure that your medical record system is installed correctly and is running";

                default:
                    // Unlike the default in _MapMessageType, an unlisted value throws here, and
                    // the exception carries that value.
                    throw new ArgumentOutOfRangeException(nameof(messageType), messageType, null);
            }
        }

        /// <summary>
        /// Picks the concrete domain type from the Type tag. Each branch passes the entity and a
        /// constructor lambda to Mapper, typed to the matching entity subtype. An unknown tag
        /// throws ArgumentOutOfRangeException with no parameter name.
        /// </summary>
        public static Domain.SearchParams ToDomain(this Entities.SearchParams searchParams)
        {
            switch (searchParams.Type)
            {
                case SearchType.QueryString:
                    return Mapper<Entities.SearchParamsQuery>.Map<Entities.SearchParams, Domain.SearchParamsQuery>(searchParams, x =>
                        new Domain.SearchParamsQuery(x.Query)
                    );

                case SearchType.Structured:
                    return Mapper<Entities.SearchParamsStructured>.Map<Entities.SearchParams, Domain.SearchParamsStructured>(searchParams, x =>
                        new Domain.SearchParamsStructured(x.NhsNumber, x.FirstName, x.LastName)
                    );
                
                // The Pds branch carries only the NHS number and the date of birth, with no names,
                // unlike the structured branch.
                case SearchType.Pds:
                    return Mapper<Entities.SearchParamsPds>.Map<Entities.SearchParams, Domain.SearchParamsPds>(searchParams, x =>
                        new Domain.SearchParamsPds(x.NhsNumber, x.DateOfBirth)
                    );

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// A static read-only set shared by every call. Membership uses the default string
        /// equality, so a code must match an entry exactly, with no trimming.
        /// </summary>
        private static readonly ImmutableHashSet<string> _selfBookTemplateSnomedCodes = ImmutableHashSet.Create(
            "836461000000103",
            "836481000000107",
            "836501000000103",
            "1240781000000106",
            "777791000000102",
            "777831000000109",
            "777851000000102",
            "980641000000103");
    }
}
