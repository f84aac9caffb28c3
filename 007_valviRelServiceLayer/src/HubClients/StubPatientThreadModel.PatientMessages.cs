/*
 * Stands in for the patient messaging service by sending patient messages locally. Each send
 * handler maps the request to a patient identity and gets or adds that patient's thread model. It
 * then builds the message text, creates texts or e-mails in the "Queued" state and pushes each one
 * into the thread through _SendSmsMessages or _SendPatientEmails. Some handlers also record an
 * assignment or schedule a follow-up item four seconds later. Each returns the patient, the ticket
 * identity and the messages it created. The file also handles attachment soft-deletes and maps a
 * ticket's assignee to users and user groups.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;
using Valvirel.Library.Extensions;
using Valvirel.PatientMessaging.PublicDto;
using Valvirel.Ticket.PublicDto;
using valviRel.Domain;
using valviRel.Shared;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using valviRel.Shared.Patient;
using valviRel.Shared.Utils;
using Serilog;
using static Valvirel.Ticket.PublicDto.PatientThreadContentTicketStateChangeNote;
using static Valvirel.Ticket.PublicDto.PatientThreadFloreyResponses;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.ServiceLayer.HubClients
{
    public partial class StubPatientThreadModel : IDisposable
    {
        /// <summary>
        /// Sends a video consultation invite as exactly one message. It goes by e-mail when the
        /// request has an address and by text otherwise, and the matching note link is then added
        /// to the thread.
        /// </summary>
        private SendAdviceResult _OnSendVideoConsult(PatientVideoConsultRequest requestData)
        {
            PatientIdentity patientIdentity = PatientIdentityMapper.MapToPatientId(requestData);

            PatientThreadTicketModel ticketModel = _GetOrAddTicketModelByExternalId(requestData);

            // Only a null address means "send a text"; an empty string still takes the e-mail
            // path.
            var patientSearchAccommodatesEmail = requestData.EmailAddress != null;
            var messageText = _BuildMessageText(requestData);

            // After these two statements exactly one of sms and email is non-null.
            var sms = patientSearchAccommodatesEmail ? null : _CreateSms(ticketModel.Patient, _currentUser, messageText, requestData.MobileNumber, "Queued");

            var email = patientSearchAccommodatesEmail
                ? _CreatePatientEmail(ticketModel.Patient, _currentUser, messageText, requestData.EmailAddress, "Queued")
                : null;

            var ticketIdentity = requestData.TicketIdentity;
            // With no given ticket, ticketSummary stays null and is passed that way to the
            // note-link helpers below.
            var ticketSummary = ticketIdentity == null
                ? null
                : _TryGetExistingTicketDetails(requestData, ticketIdentity)?.TicketSummary;

            // Having both set is only logged. Processing goes on, and the assignment below can
            // still run.
            if (requestData.Assignee != null && ticketIdentity != null)
            {
                Log.Error("Stub Model: Both TicketIdentity and Assignee set");
            }

            // Wrapping the one message in an array and dropping nulls lets the shared send helpers
            // take zero or one item, so the channel not chosen sends nothing.
            _SendSmsMessages(patientIdentity, ticketModel, _currentUser, new []{sms}.WhereNotNull().ToImmutableArray(), ticketIdentity);
            _SendPatientEmails(patientIdentity, ticketModel, _currentUser, new[] {email}.WhereNotNull().ToImmutableArray(), ticketIdentity);

            // Assignment happens only on the text path; an e-mail request with an assignee gets
            // none. The channel check also guarantees that sms is non-null here.
            if (requestData.Assignee != null && !patientSearchAccommodatesEmail)
            {
                var ticketIdentityForSms = new TicketIdentity
                {
                    Type = TicketIdentityType.Sms,
                    Id = sms.Id
                };

                // The ticket for a new assignment is keyed on the new text's own id, typed
                // Sms, so it matches what _ToTicketIdentity would build for the same
                // text.
                var isUrgent = _GetUrgentStateOfTicket(requestData, ticketIdentityForSms);

                var ticketSummaryNewItem = _CreateTicketSummary(
                    ticketIdentityForSms,
                    assignee: requestData.Assignee,
                    isUrgent: isUrgent);

                // The note records the assignment against the summary just built for the new
                // text's ticket.
                var stateChangeNote = _CreateStateChangeNote(requestData, requestData.Assignee, PatientThreadContentTicketStateChangeNote.TicketState.Assignment, ticketSummaryNewItem);

                // Comparing with true passes false for any urgency value other than true.
                _UpdateWithTicketAssignmentAndItem(
                    ticketIdentityForSms,
                    requestData,
                    requestData.Assignee,
                    true,
                    isUrgent == true,
                    stateChangeNote);
            }

            // add video sms note link
            if (sms != null)
            {
                // The link is added after the message has been sent into the thread, using the
                // message's own id.
                _GenerateVideoSmsNoteLinkAndUpdateThread(ticketModel, sms.Id, patientIdentity, ticketSummary: ticketSummary);
            }

            // add video email note link
            if (email != null)
            {
                _GenerateVideoEmailNoteLinkAndUpdateThread(ticketModel, email.Id, patientIdentity, ticketSummary: ticketSummary);
            }

            // A given TicketIdentity always wins. Otherwise the identity is built from whichever
            // message exists, with type Sms for a text and PatientEmail
            // for an e-mail.
            var ticketId = sms != null
                ? _GetTicketIdentity(requestData.TicketIdentity, sms)
                : _GetTicketIdentity(requestData.TicketIdentity, email);

            // Nulls are dropped, so the array for the channel not used is empty.
            return new SendAdviceResult
            {
                Patient = ticketModel.Patient,
                TicketIdentity = ticketId,
                Messages = new[] {sms}.WhereNotNull().ToImmutableArray(),
                EmailMessages = new[] {email}.WhereNotNull().ToImmutableArray()
            };
        }

        /// <summary>
        /// Sends each message in the request as its own text to one number, with no e-mail,
        /// assignment or delayed item. For example, a request with three messages yields three
        /// queued texts.
        /// </summary>
        private SendAdviceResult _OnSendPatientMessage(PatientMessageRequest requestData)
        {
            PatientIdentity patientIdentity = PatientIdentityMapper.MapToPatientId(requestData);

            PatientThreadTicketModel patientThread = _GetOrAddTicketModelByExternalId(requestData);

            // The number is sanitised once per message, and the call blocks on Result each time.
            ImmutableArray<PatientThreadSMS> smsList = requestData.Messages.Value.ToImmutableArray(message =>
                _CreateSms(patientThread.Patient, _currentUser, _BuildMessageText(message), MobileNumberHelper.SanitiseUkMobileNumber(requestData.MobileNumber).Result, "Queued"));

            // With no given ticket, each text lands under a ticket keyed on its own id.
            _SendSmsMessages(patientIdentity, patientThread, _currentUser, smsList, requestData.TicketIdentity);

            // The result names the given ticket or, failing that, the first text's ticket, even
            // when other texts went under their own.
            var ticketIdentity = _GetTicketIdentity(requestData.TicketIdentity, smsList.FirstOrDefault());

            return new SendAdviceResult
            {
                Patient = patientThread.Patient,
                TicketIdentity = ticketIdentity,
                Messages = smsList
            };
        }

        /// <summary>
        /// Sends a self-booking invite as one text. It can assign a new ticket and adds a generic
        /// note about four seconds later.
        /// </summary>
        private SendAdviceResult _OnSendSelfBookPatientMessage(PatientSelfBookRequest requestData)
        {
            PatientIdentity patientIdentity = PatientIdentityMapper.MapToPatientId(requestData);

            PatientThreadTicketModel ticketModel = _GetOrAddTicketModelByExternalId(requestData);

            // Falls back to a fixed practice name when the organisation has none; the name ends
            // the message.
            string orgName = _identityProvider.GetOrganisation().Name ?? "The Valvirel Practice (29392)";

            string messageText = _BuildMessageText(requestData, orgName);

            PatientThreadSMS sms = _CreateSms(ticketModel.Patient, _currentUser, messageText, requestData.MobileNumber, "Queued");

            TicketIdentity ticketIdentity = requestData.TicketIdentity;

            if (ticketIdentity != null)
            {
                var _ = _TryGetExistingTicketDetails(requestData, ticketIdentity)?.TicketSummary;
            }

            if (requestData.Assignee != null && ticketIdentity != null)
            {
                Log.Error("Stub Model: Both TicketIdentity and Assignee set");
            }

            _SendSmsMessages(patientIdentity, ticketModel, _currentUser, new []{sms}.WhereNotNull().ToImmutableArray(), ticketIdentity);

            // Unlike the video path, this one has no channel check, because this request always
            // yields a text and sms is never null here.
            if (requestData.Assignee != null)
            {
                var ticketIdentityForSms = new TicketIdentity
                {
                    Type = TicketIdentityType.Sms,
                    Id = sms.Id
                };

                var isUrgent = _GetUrgentStateOfTicket(requestData, ticketIdentityForSms);

                var ticketSummaryNewItem = _CreateTicketSummary(
                    ticketIdentityForSms,
                    assignee: requestData.Assignee,
                    isUrgent: isUrgent);

                var stateChangeNote = _CreateStateChangeNote(requestData, requestData.Assignee, PatientThreadContentTicketStateChangeNote.TicketState.Assignment, ticketSummaryNewItem);

                _UpdateWithTicketAssignmentAndItem(
                    ticketIdentityForSms,
                    requestData,
                    requestData.Assignee,
                    true,
                    isUrgent == true,
                    stateChangeNote);
            }

            // The model is fetched again by the same external id after the send and any
            // assignment. This later reference is the one the delayed note uses.
            PatientThreadTicketModel ticketModel2 = _GetOrAddTicketModelByExternalId(requestData);

            TicketIdentity ticketIdentity2 = _GetTicketIdentity(requestData.TicketIdentity, sms);

            // The note is added on a timer about four seconds after this method returns. The
            // subscription is not kept, so nothing here can cancel it.
            Observable.Timer(TimeSpan.FromSeconds(4)).Subscribe(_ =>
            {
                _GenerateGenericNote(ticketModel2, ticketIdentity2);
            });


            return new SendAdviceResult
            {
                Patient = ticketModel.Patient,
                TicketIdentity = ticketIdentity2,
                Messages = ImmutableArray.Create(sms)
            };
        }

        /// <summary>
        /// Builds the text as body, then link, footer and organisation name, each ending in a
        /// newline. The body gets no newline of its own, so the link follows it directly. A null
        /// TimeoutDays becomes 0.
        /// </summary>
        private static string _BuildMessageText(PatientSelfBookRequest request, string orgName)
        {
            var messageBuilder = new StringBuilder(request.MessageBody);

            var link = PatientAdviceSelfBookLink.GenerateMessageLink(true, request.TimeoutDays.GetValueOrDefault());
            messageBuilder.AppendLine(link);

            messageBuilder.AppendLine(request.MessageFooter);

            // add organisation to message
            messageBuilder.AppendLine(orgName);

            return messageBuilder.ToString();
        }

        /// <summary>
        /// The body and footer are joined with no separator, and the footer uses Append. So the
        /// practice name sits on the footer's line; for example, footer "Thanks, " gives "Thanks,
        /// The Valvirel Practice" and then a newline.
        /// </summary>
        private static string _BuildMessageText(PatientVideoConsultRequest request)
        {
            var messageBuilder = new StringBuilder(request.MessageBody);

            messageBuilder.Append(request.MessageFooter);

            // add organisation to message
            messageBuilder.AppendLine("The Valvirel Practice");

            return messageBuilder.ToString();
        }

        private static string _BuildMessageText(PatientMessage request)
        {
            var messageBuilder = new StringBuilder(request.MessageBody);

            // The empty property pattern matches any non-null link. Its name and URL land on
            // separate lines after the body.
            if (request.NhsChoicesLink is {} nhsChoicesLinkSummary)
            {
                messageBuilder.AppendLine($"NHS UK Advice: {nhsChoicesLinkSummary.Name}" + $"\n{nhsChoicesLinkSummary.Url}");
            }

            // As in the video text, the signoff uses Append, so the practice name follows it on
            // the same line.
            messageBuilder.Append(request.MessageSignoff);

            // add organisation to message
            messageBuilder.AppendLine("The Valvirel Practice");

            return messageBuilder.ToString();
        }

        /// <summary>
        /// Sends a questionnaire invite as one text with a fixed wording, then adds the
        /// questionnaire item about four seconds later.
        /// </summary>
        private SendAdviceResult _OnSendFloreyEnrolment(FloreyEnrolmentRequest requestData)
        {
            PatientIdentity patientIdentity = PatientIdentityMapper.MapToPatientId(requestData);

            PatientThreadTicketModel ticketModel = _GetOrAddTicketModelByExternalId(requestData);

            // The questionnaire link text is sent exactly as written here.
            var message = $"{requestData.TextMessageGreeting}\nI'd like you to complete some questions about your health. Please complete this questionnaire: <url to florey>. \nThanks,\nValvirel team";

            PatientThreadSMS sms = _CreateSms(ticketModel.Patient, _currentUser, message, requestData.MobileNumber, "Queued");

            _SendSmsMessages(patientIdentity, ticketModel, _currentUser, new[] { sms }.ToImmutableArray(), requestData.TicketIdentity);

            Observable.Timer(TimeSpan.FromSeconds(4)).Subscribe(_ =>
            {
                // The second argument is true only when the mobile number's last character is '0'.
                // The ticket identity is worked out inside the callback from the same inputs as
                // the returned one, so the two match.
                _GenerateFlorey(ticketModel, requestData.MobileNumber.Last() == '0', false, sms, _GetTicketIdentity(requestData.TicketIdentity, sms));
            });

            return new SendAdviceResult
            {
                Patient = ticketModel.Patient,
                TicketIdentity = _GetTicketIdentity(requestData.TicketIdentity, sms),
                Messages = ImmutableArray.Create(sms)
            };
        }

        /// <summary>
        /// A given identity wins. Otherwise the ticket is keyed on the text's own id with type Sms.
        /// </summary>
        private static TicketIdentity _GetTicketIdentity(TicketIdentity ticketIdentity, PatientThreadSMS sms)
        {
            return ticketIdentity ?? _ToTicketIdentity(sms);
        }

        /// <summary>
        /// The text must be non-null, because its id is read directly.
        /// </summary>
        private static TicketIdentity _ToTicketIdentity(PatientThreadSMS sms)
        {
            return new TicketIdentity
            {
                Type = TicketIdentityType.Sms,
                Id = sms.Id
            };
        }

        /// <summary>
        /// Works like the text overload, but builds the identity from the e-mail with type
        /// PatientEmail.
        /// </summary>
        private static TicketIdentity _GetTicketIdentity(TicketIdentity ticketIdentity, PatientThreadEmail email)
        {
            TicketIdentity result = ticketIdentity;

            if (ticketIdentity == null)
            {
                result = new TicketIdentity
                {
                    Type = TicketIdentityType.PatientEmail,
                    Id = email.Id
                };
            }

            return result;
        }



        /// <summary>
        /// Finds the attachment by walking every thread model for the patient, then each ticket
        /// item's questionnaire response note with the given note id. From there it goes through
        /// that note's responses and each answer's attachments. Items without such a note give null
        /// and are dropped by the id check, and null response or attachment lists count as empty.
        /// </summary>
        private void _SoftDeleteAttachment(PatientUploadSoftDelete requestData)
        {
            FloreyPatientAttachment softDeletedAttachment =
                _GetAllTicketModels().Where(x => x.Patient?.ValviRelId == requestData.PatientId)
                    .SelectMany(x => x.Tickets)
                    .SelectMany(x => x.Items.Value)
                    .Select(x => x.FloreyResponseNote)
                    .Where(x => x?.Id == requestData.NoteId)
                    .SelectMany(x => x.Message.Responses ?? ImmutableArray<PatientThreadFloreyResponses.FloreyResponse>.Empty)
                    .SelectMany(x => x.Answer.FloreyPatientAttachments ?? ImmutableArray<FloreyPatientAttachment>.Empty)
                    .FirstOrDefault(x => x.AttachmentId == requestData.AttachmentId);

            // When nothing matches, the miss is only logged and no data changes.
            if (softDeletedAttachment == null)
            {
                Log.Error("Stub Model: Could not find SoftDelete attachment");
                return;
            }

            // The attachment stays in place and is marked deleted through its Event. The event
            // records the current user, the local time with its offset, and the given reason.
            softDeletedAttachment.Event = new FloreyPatientAttachment.AttachmentEvent
            {
                UserId = _currentUser.ValviRelId,
                EventTime = DateTimeOffset.Now,
                IsSoftDelete = true,
                Description = requestData.ReasonForDeletion
            };
        }

        private void _SendSmsMessages(
            PatientIdentity patientIdentity,
            PatientThreadTicketModel ticketModel,
            PatientThreadUser user,
            ImmutableArray<PatientThreadSMS> listOfSms,
            TicketIdentity ticketIdentity = null)
        {
            // Each text goes into the thread in list order, under the given ticket or its own.
            listOfSms.ForEach(sms =>
            {
                // Each text resolves its own identity, so with no given ticket every text gets a
                // separate ticket.
                var identity = _GetTicketIdentity(ticketIdentity, sms);
                // The update lists only the sending user and no groups. The ticket's last-updated
                // time is set to the text's creation time.
                _OnNextThreadItem(patientIdentity, identity, sms.ToUpdate(ticketModel.Patient, ImmutableArray.Create(user),
                    ImmutableArray<PatientThreadUserGroup>.Empty, _CreateTicketSummary(identity, lastUpdated: sms.CreatedAt)));
            });
        }

        /// <summary>
        /// Finds who a ticket is assigned to: a matching user group wins, then a single user, and
        /// otherwise both lists are empty. SingleOrDefault throws if more than one entry matches.
        /// </summary>
        private (ImmutableArray<PatientThreadUser> Users, ImmutableArray<PatientThreadUserGroup> UserGroups) _GetReferenceUsersAndUserGroups(TicketSummary ticketSummary)
        {
            var userGroup = _allUserGroups.SingleOrDefault(x => x.Id == ticketSummary?.Assignee?.UserGroupId);

            if (userGroup != null)
            {
                // A group missing from the map still comes back, with an empty member list.
                var (group, users) = _userGroupMap.TryGetStruct(userGroup.Id) ?? (default, ImmutableArray<PatientThreadUser>.Empty);

                return (Users: users, UserGroups: ImmutableArray.Create(userGroup));
            }

            var user = _allUsers.SingleOrDefault(x => x.ValviRelId == ticketSummary?.Assignee?.UserId);

            if (user != null)
            {
                return (Users: ImmutableArray.Create(user), UserGroups: ImmutableArray<PatientThreadUserGroup>.Empty);
            }

            return (Users: ImmutableArray<PatientThreadUser>.Empty, UserGroups: ImmutableArray<PatientThreadUserGroup>.Empty);
        }

        private void _SendPatientEmails(
            PatientIdentity patientIdentity,
            PatientThreadTicketModel ticketModel,
            PatientThreadUser user,
            ImmutableArray<PatientThreadEmail> emails,
            TicketIdentity ticketIdentity = null)
        {
            // Works the same way as _SendSmsMessages, for e-mails.
            emails.ForEach(email =>
            {
                // The identity is typed PatientEmail when no ticket is given, so an e-mail never
                // shares a ticket with a text unless one is passed in.
                var identity = _GetTicketIdentity(ticketIdentity, email);
                _OnNextThreadItem(patientIdentity, identity, email.ToUpdate(ticketModel.Patient, ImmutableArray.Create(user),
                    ImmutableArray<PatientThreadUserGroup>.Empty, _CreateTicketSummary(identity, lastUpdated: email.CreatedAt)));
            });
        }
    }
}
