/*
 * Static helpers that pick the template the compose screen should use from the shared
 * message-patient state, and map a template source to its display label.
 */
using System;
using valviRel.ServiceLayer.Entities;
using Serilog;

namespace valviRel.UI.MessagePatient.Compose
{
    public static class TemplateSelectorHelpers
    {
        public static MessageTemplate GetMessageTemplate(MessagePatientState messagePatientState)
        {
            // In the Florey workflow the selected Florey template is converted into a
            // MessageTemplate; every other workflow returns the messages state's selection
            // unchanged.
            return messagePatientState.ActiveWorkflow switch
            {
                ActiveWorkflow.Florey => _ConvertFloreyToTemplate(messagePatientState.FloreyState.SelectedFloreyTemplate),
                _ => messagePatientState.MessagesState.SelectedMessageTemplate
            };
        }

        private static MessageTemplate _ConvertFloreyToTemplate(FloreyTemplate floreyTemplate)
        {
            // A null selection stays null rather than being converted; otherwise Id, Title,
            // Source, Path and Availability are copied across.
            return floreyTemplate == null ? null : new MessageTemplate(floreyTemplate.Id, floreyTemplate.Title, floreyTemplate.Source, floreyTemplate.Path, floreyTemplate.Availability, false);
        }

        public static string GetTemplateType(MessageTemplate.MessageTemplateSource selectedTemplateSource)
        {
            // Groups sources the same way the view model's icon helpers do, but an unlisted value
            // is logged and returns "Unknown" rather than throwing.
            switch (selectedTemplateSource)
            {
                case MessageTemplate.MessageTemplateSource.ValviRel:
                case MessageTemplate.MessageTemplateSource.Organisation:
                case MessageTemplate.MessageTemplateSource.User:
                    return "Template";
                case MessageTemplate.MessageTemplateSource.Pathway:
                    return "Pathway";
                case MessageTemplate.MessageTemplateSource.Florey:
                case MessageTemplate.MessageTemplateSource.FloreyTeam:
                    return "Florey";
                default:
                    Log.Error("Unexpected template type {Type}", selectedTemplateSource);
                    return "Unknown";
            }
        }
    }
}
