/*
 * Lists product modules, each with an EnumDescription label that differs from its member name; for
 * example, WebBatch is labelled "Web - Batch Messaging". Enum ToString returns the member name, so
 * showing the label means reading the attribute. Implicit values run from 0 in declaration order.
 */
using Valvirel.Library.Extensions;

namespace valviRel.Shared.Constants;

public enum ModuleNames
{
    [EnumDescription("Patient Triage")] PatientTriage,
    [EnumDescription("Video")] Video,
    [EnumDescription("SMS Non GP Default")] SmsNonGpDefault,
    [EnumDescription("SMS Lite")] SmsLite,
    [EnumDescription("SMS Plus")] SmsPlus,
    [EnumDescription("Florey Plus")] FloreyPlus,
    [EnumDescription("Batch Messaging and Appointment Reminders")] BatchMessagingAndAppointmentReminders,
    [EnumDescription("Web - Batch Messaging")] WebBatch,
    [EnumDescription("Self Book Individual")] SelfBookIndividual,
    [EnumDescription("Self Book Batch")] SelfBookBatch,
    [EnumDescription("Scribe Free Trial")] ScribeFreeTrial,
    [EnumDescription("Scribe Lite")] ScribeLite,
    [EnumDescription("Scribe Premium")] ScribePremium
}
