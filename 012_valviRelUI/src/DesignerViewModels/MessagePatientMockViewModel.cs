/*
 * Supplies a message-patient view model with fixed values and no behaviour for design time. Each
 * child view model is a mock created once when the object is built, and the four action methods do
 * nothing. The analytics probe always reports a desktop process with no identifiers.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.MessagePatient;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.PatientServices;
using System.Collections.Immutable;

namespace valviRel.UI.DesignerViewModels
{
    public class MessagePatientMockViewModel : IMessagePatientViewModel
    {
        public PatientAdviceDetailsViewModel PatientInfo { get; } = new PatientAdviceDetailsMockViewModel();

        public IContactSelectorViewModel ContactSelector { get; } = new ContactSelectorMockViewModel();

        public IPatientSenderViewModel PatientSenderViewModel { get; } = new PatientMessagesMockViewModel();

        /// <summary>
        /// Never assigned, so the template browser always reads as hidden.
        /// </summary>
        public bool ShowTemplateBrowser { get; }

        public bool IsEnabled { get; set; }

        public bool ShowCodesMessage { get; } = true;

        public ImmutableArray<string> CodeDescriptions { get; } = ImmutableArray.Create("Code");

        public IMessageTemplateSelectorComposeViewModel TemplateSelector { get; } = new MessageTemplateSelectorComposeMockViewModel();

        public PrincipalSystemProcessInfo DetectPrincipalSystemProcessForAnalytics() =>
            new PrincipalSystemProcessInfo(PrincipalSystemType.Desktop, ImmutableArray<int>.Empty);

        public void ApplyTemplate(MessageTemplate template)
        { }

        public void SelectInitialWorkflow(ActiveWorkflow activeWorkflow)
        { }

        public void SelectSMSAdvice()
        {}

        public void SelectFlorey()
        { }
    }
}
