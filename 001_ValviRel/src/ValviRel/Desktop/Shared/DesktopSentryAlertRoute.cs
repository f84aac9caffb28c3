using Valvirel.Library.Extensions;

namespace valviRel.Desktop.Shared
{
    /// <summary>
    /// Only alerts from the desktop app will be handled in the alerts channel, as it should be easier for an admin to
    /// notify support about issues (they can add a custom alert rule).
    /// Exceptions in Ticket API will go to the default route as they can be accessed more easily by support.
    /// </summary>
    public enum DesktopSentryAlertRoute
    {
        /// <summary>
        /// DefaultRoute is first, so an unset value of this enum is the default route. The
        /// lowercase EnumDescription strings label each route.
        /// </summary>
        [EnumDescription("default")]
        DefaultRoute,
        
        [EnumDescription("conversations")]
        Conversations,
        
        [EnumDescription("clinicianmessaging")]
        ClinicianMessaging,
        
        [EnumDescription("account")]
        Account,
        
        [EnumDescription("appointment")]
        Appointment,
        
        [EnumDescription("recordview")]
        RecordView,
        
        [EnumDescription("integrations")]
        Integrations,
        
        [EnumDescription("webview2")]
        WebView2,
        
        [EnumDescription("install")]
        Install,
        
        [EnumDescription("desktop")]
        Desktop,
        
        [EnumDescription("clinician")]
        Clinician,
        
        [EnumDescription("cognita")]
        Cognita,
        
        [EnumDescription("mads7epic")]
        Mads7Epic,
        
        [EnumDescription("messagesend")]
        MessageSend,
        
        [EnumDescription("messaging")]
        Messaging,
        
        [EnumDescription("patientthread")]
        PatientThread,
        
        [EnumDescription("slackmessengerchannel")]
        SlackMessengerChannel,
        
        [EnumDescription("supportaini")]
        SupportAini,
        
        [EnumDescription("supportmessage")]
        SupportMessage,
        
        [EnumDescription("updaterrun")]
        UpdaterRun,
        
        [EnumDescription("visionintegration")]
        VisionIntegration,
    }
}
