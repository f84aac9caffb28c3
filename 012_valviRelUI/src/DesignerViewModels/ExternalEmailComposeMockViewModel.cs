/*
 * Implements IExternalEmailComposeViewModel with a fixed multi-line body, save-to-record switched
 * on, sending shown as in progress and a sample SendTo view model. Attachments come from a nested
 * AttachFileControlMockViewModel. Its commands complete at once or run empty actions, and
 * OnBodyTextBoxKeyDown ignores every key.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using System.Windows.Input;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.UI.ExternalEmail;
using valviRel.UI.Shared.Attachments;

namespace valviRel.UI.DesignerViewModels
{
    public class ExternalEmailComposeMockViewModel : IExternalEmailComposeViewModel
    {
        /// <summary>
        /// Stays false even though Body holds text, because the two are not linked here.
        /// </summary>
        public bool BodyHasContent { get; }
        public IAttachFileControlViewModel AttachFile { get; } = new AttachFileControlMockViewModel();
        /// <summary>
        /// Takes a nullable bool parameter and returns a completed task without using it.
        /// </summary>
        public AsyncRelayCommand<bool?> SendCommand { get; } = new AsyncRelayCommand<bool?>(_ => Task.CompletedTask);
        public ICommand DismissUploadInProgressWarningCommand { get; } = new RelayCommand(Valvirel.Library.Extensions.Actions.Empty);

        public bool DisplayTestFlow { get; }
        public bool DisplayConsultationsWarning { get; }
        public bool HasSnomedCodeTexts { get; } 

        public bool CanSaveToRecord { get; } = true;
        public ImmutableArray<string> SnomedCodeTexts { get; } = ImmutableArray<string>.Empty;
        public string Body { get; set; } = @"Hi,
Please can you review this med request

Thanks
Dr. ValviRel";

        public void OnBodyTextBoxKeyDown(Key key, ModifierKeys modifierKeys)
        {
        }

        public bool SaveToRecord { get; set; } = true;
        public ISendToViewModel SendTo { get; } = new SendToMockViewModel();
        public bool IsSending { get; } = true;
        public ICommand ShowPreviousMessage { get; } = new AsyncRelayCommand(() => Task.CompletedTask);
        public bool CanShowPreviousMessage { get; set; } = true;
        public Template Template { get; }
        public bool UseReferralView { get; }

        /// <summary>
        /// Built from the real TemplateBoxWithPopOverViewModel with null as its first three
        /// arguments and an empty template action, so it has no template data behind it.
        /// </summary>
        public TemplateBoxWithPopOverViewModel TemplateBoxWithPopOver { get; } =
            new TemplateBoxWithPopOverViewModel(null, null, null, Valvirel.Library.Extensions.Actions.Empty<Template>);
    }
}
