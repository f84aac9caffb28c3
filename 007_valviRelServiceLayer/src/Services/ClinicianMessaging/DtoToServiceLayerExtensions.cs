/*
 * Converts external email and clinician messaging transfer objects into service-layer entities:
 * assignees, conversations, messages, events, message bodies, templates, medical codes and
 * attachments. Conversation mapping builds on message and event mapping. Messages that cannot be
 * mapped come back as null and are filtered out, so one bad item does not fail the whole
 * conversation. Read state and unread flags are worked out for the user id passed in. Unknown
 * assignee and event types are turned into placeholder entities, while an unknown template type
 * throws.
 */
using valviRel.Shared.Extensions;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using Valvirel.ClinicianMessaging.PublicDto;
using valviRel.Shared.DTO;
using valviRel.Shared.DTO.ExternalEmail;
using valviRel.Shared.MedicalRecord;
using valviRel.ServiceLayer.Entities;
using Assignee = valviRel.Shared.DTO.ExternalEmail.Assignee;
using AssignedEvent = valviRel.ServiceLayer.Entities.AssignedEvent;

namespace valviRel.ServiceLayer.Services.ClinicianMessaging {
    public static class DtoToServiceLayerExtensions {
 /// <summary>
 /// Chooses the entity subtype from the assignee type. None and any unrecognised value are logged
 /// as errors and become an UnknownAssignee instead of throwing.
 /// </summary>
 public static AssigneeBase Map(this Assignee assignee) {
switch (assignee.AssigneeType) {
case AssigneeType.User:
return new UserAssignee(assignee.AssignedUser.Map());
case AssigneeType.UserGroup:
              return new UserGroupAssignee(assignee.AssignedUserGroup.Map());
case AssigneeType.None:
default:
            Log.Error("Could not map ExternalEmail.AssigneeType: {AssigneeType}", assignee.AssigneeType);
              return new UnknownAssignee();
}
}

        /// <summary>
        /// A null conversation maps to null. The fallback recipient is passed down to each incoming
        /// message whose recipient is missing.
        /// </summary>
        public static EmailConversation? MapLegacy(this ExternalEmailConversation? conv, string userId, string? fallbackRecipient)
        {
          if (conv == null)
          {
            return null;
          }
            // When Messages is null the whole chain short-circuits, so the conversation gets a
            // null message array rather than an empty one. Events, by contrast, is enumerated
            // directly.
            var mappedMessages = conv.Messages?.Select(m => m.Map(userId, fallbackRecipient)).FilterNotNullImmutableArray();
          var mappedEvents = conv.Events.Select(conversationEvent => conversationEvent.Map(userId)).FilterNotNullImmutableArray();

            // A missing archived flag is treated as not archived.
            return new
                EmailConversation (
                conv.WorkspaceConversationId,
                conv.EmailConversationId,
                conv.CaseReference,
                conv.ConversationSubject,
                mappedMessages,
                mappedEvents,
                conv.Assignee.Map(),
                conv.IsArchived ?? false,
              conv.WorkspaceConversationRowVersion
            );
        }

      /// <summary>
      /// Pairs the thread's patient with the conversation mapped by MapLegacy. The conversation
      /// part is null only when the source conversation is null, which cannot happen here because
      /// it is the receiver.
      /// </summary>
      public static PatientEmailConversation Map(this ExternalEmailConversation conv, string userId, string?  fallbackRecipient) {
            return new PatientEmailConversation(
                conv.PatientThreadPatient.Map(),
                conv.MapLegacy(userId, fallbackRecipient)
          );
        }

        /// <summary>
        /// Returns null for a null item, for the None or unknown types, and for any exception
        /// thrown while mapping. Callers filter these nulls out.
        /// </summary>
        public static EmailMessage? Map(this ExternalEmailMessageItem? item, string userId, string? fallbackRecipient)
        {
          if (item == null)
          {
              return null;
          }
          try
          {
            switch (item.Type)
            {
              case ExternalEmailMessageType.Incoming:
                // For incoming mail, the recipient name falls back to the supplied value, and the
                // sender shows as its display name, or as its email when the name is blank. The
                // message counts as read only if a user state for this user id has HasRead set.
                return new EmailMessage(
                  item.Incoming!.Recipient?.Name ?? fallbackRecipient,
                  item.Incoming.Sender.DisplayName.IsNullEmptyOrWhiteSpace()
                    ? item.Incoming.Sender.Email
                    : item.Incoming.Sender.DisplayName,
                  item.Incoming.MessageBody.Map(),
                  item.Incoming.Id,
                  item.Incoming.ReceivedTime.GetValueOrDefault(),
                  item.Incoming.WriteToRecordState?.HasWrittenToRecord,
                  item.Incoming.WriteToRecordState?.WriteTime,
                  item.Incoming.WriteToRecordState?.WrittenByUserName,
                  item.Incoming.UserStates?.Any(x => x.UserId == userId && x.HasRead) ?? false,
                  EmailMessageType.Incoming,
                  item.Incoming.Attachments._MapEmailAttachments(),
                  item.Incoming.Recipient?.ValviRelId,
                  item.Incoming.Recipient?.Email,
                  item.Incoming.Sender.Email
                );
              
              case ExternalEmailMessageType.Outgoing:
                // For outgoing mail the fallback applies to the recipient instead: a blank display
                // name is replaced by the email. The record id comes from the sender rather than
                // the recipient.
                return new EmailMessage(
                  item.Outgoing!.Recipient.DisplayName.IsNullEmptyOrWhiteSpace() ? item.Outgoing.Recipient.Email : item.Outgoing.Recipient.DisplayName,
                 item.Outgoing.Sender.Name,
                  item.Outgoing.MessageBody.Map(),
                  item.Outgoing.Id,
                  item.Outgoing.SentTime.GetValueOrDefault(),
                  item.Outgoing.WriteToRecordState?.HasWrittenToRecord,
                  item.Outgoing.WriteToRecordState?.WriteTime,
                  item.Outgoing.WriteToRecordState?.WrittenByUserName,
                  item.Outgoing.UserStates?.Any(x => x.UserId == userId && x.HasRead) ?? false,
                  EmailMessageType.Outgoing,
                  item.Outgoing.Attachments._MapEmailAttachments(),
                  item.Outgoing.Sender.ValviRelId,
                  item.Outgoing.Recipient?.Email,
                  item.Outgoing.Sender.Email
                );

              case ExternalEmailMessageType.None:
              default:
                // Unknown types are logged as warnings, not errors, and the message is left out of
                // the conversation.
                Log.Warning("Dropping email of unknown type {type}", item.Type);
                return null;
            }
            }
            catch (Exception ex)
            {
              // Catching here turns a missing nested object, such as a null Incoming on an
              // Incoming-typed item, into a dropped message.
              Log.Error(ex, "Unable to map email item");
              return null;
            }
        }

        /// <summary>
        /// Copies the three body parts into the entity without changing them.
        /// </summary>
        public static Entities.MessageBody Map(this valviRel.Shared.DTO.ExternalEmail.MessageBody messageBody) => new(messageBody.MessagePrefix, messageBody.MainMessage, messageBody.PreviousMessages);

        public static Entities.ConversationEvent Map(this valviRel.Shared.DTO.ExternalEmail.ConversationEvent conversationEvent, string userId) {
              // This is true when the user has an unread notification for the event. With no
              // notifications it is false.
              var isUnread = conversationEvent.EventNotifications.Any(x => !x.HasRead && x.UserId == userId);
              switch (conversationEvent.Type)
              {
                  case EventType.Assigned:
                    // Only assignment events keep their assignee, raising user and notes. The
                    // raising user may be null.
                    return new AssignedEvent(
                      conversationEvent.Id,
                      conversationEvent.Assignee.Map(),
                      conversationEvent.RaisedAt,
                      isUnread,
                      conversationEvent.RaisedByUser?.Map(),
                      conversationEvent.Notes
                    );
                  
                  // Archive events are not modelled yet. Like unknown types, they keep only id,
                  // time and notification state.
                  case EventType.Archived:
                  case EventType.Unarchived:
                  default:
                    return new UnknownEvent(conversationEvent.Id, conversationEvent.RaisedAt, isUnread);
                }


         }

        /// <summary>
        /// Maps each template with no use case attached.
        /// </summary>
        public static IReadOnlyCollection<Entities.ClinicianMessaging.Template> Map(this IEnumerable<Template> templates) => templates.ToArray(x => x.Map());

        /// <summary>
        /// The use case is optional. It is null when the template is mapped through the collection
        /// overload.
        /// </summary>
        public static Entities.ClinicianMessaging.Template Map(
            this Template template, Entities.ClinicianMessaging.UseCase? useCase = null) =>
            new(
                template.Id,
                template.Title,
                template.Content,
                template.TemplateType._Map(),
                _MapToDomainMedicalCodes(template.SnomedCodes),
                useCase
            );

        private static ImmutableArray<MedicalCodeIdentity> _MapToDomainMedicalCodes(ImmutableArray<SnomedCodeFull>? snomedCodes) {
            if (snomedCodes == null) {
                return ImmutableArray<MedicalCodeIdentity>.Empty;
            }
            // Every code is tagged with the SNOMED scheme and keeps only its concept id, and a
            // null array gives an empty list.
            return snomedCodes.GetValueOrDefault().ToImmutableArray(x => new MedicalCodeIdentity(x.ConceptId, Scheme.SNOMED));
        }

        /// <summary>
        /// Global templates become ValvirelTemplate. Workspace and user templates keep their names.
        /// Any other value throws ArgumentOutOfRangeException, which stops the whole template
        /// mapping.
        /// </summary>
        private static Entities.ClinicianMessaging.TemplateType _Map(this Valvirel.ClinicianMessaging.PublicDto.TemplateType type) => type switch {
            Valvirel.ClinicianMessaging.PublicDto.TemplateType.GlobalTemplate => Entities.ClinicianMessaging.TemplateType.ValvirelTemplate,
            Valvirel.ClinicianMessaging.PublicDto.TemplateType.WorkspaceTemplate => Entities.ClinicianMessaging.TemplateType.WorkspaceTemplate,
            Valvirel.ClinicianMessaging.PublicDto.TemplateType.UserTemplate => Entities.ClinicianMessaging.TemplateType.UserTemplate,
            _ => throw new ArgumentOutOfRangeException(nameof(type), type, null)
        };

        private static ImmutableArray<EmailAttachment> _MapEmailAttachments(this ImmutableArray<ExternalEmailAttachment>? dtoAttachments) {
            if (dtoAttachments == null) {
                return ImmutableArray<EmailAttachment>.Empty;
            }
            // Each attachment keeps only its id and display name, and a null array gives an empty
            // list.
            return dtoAttachments.GetValueOrDefault().ToImmutableArray(a => new EmailAttachment(a.Id, a.DisplayName));
        }
    }
}
