/*
 * Top-level contract for messaging a patient. It exposes patient info, a contact selector, a
 * template selector and whichever sender view model is currently active. Its methods choose the
 * initial workflow from an ActiveWorkflow, switch to SMS advice or Florey, apply a
 * MessageTemplate, and report the principal system process for analytics, alongside enabled,
 * template-browser and codes-message flags.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.PatientServices;
namespace valviRel.UI.MessagePatient
{
    public interface IMessagePatientViewModel
    {
        PatientAdviceDetailsViewModel PatientInfo { get; }
        IContactSelectorViewModel ContactSelector { get; }

        void SelectInitialWorkflow(ActiveWorkflow activeWorkflow);

        void SelectSMSAdvice();

        void SelectFlorey();

        bool ShowTemplateBrowser { get; }

        IPatientSenderViewModel PatientSenderViewModel { get; }

        PrincipalSystemProcessInfo DetectPrincipalSystemProcessForAnalytics();

        void ApplyTemplate(MessageTemplate template);

        IMessageTemplateSelectorComposeViewModel TemplateSelector { get; }

        bool IsEnabled { get; }

        bool ShowCodesMessage { get; }
    }
}
