/*
 * Builds the option list for starting an external email, plus commands for a blank compose and for
 * feedback. Each option's command records the option's text with analytics and looks up the
 * template for its use case. It then passes that template and a preset attachment kind to the
 * compose delegate supplied by the caller. The template is fetched again on every click and is not
 * reused from the option's own InitializeCommand lookup. A failed lookup still opens compose, with
 * a null template.
 */
using System;
using System.Collections.Immutable;
using System.Windows;
using System.Windows.Input;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Entities.ClinicianMessaging;
using valviRel.ServiceLayer.Interfaces;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using Valvirel.Library.Extensions.Analytics.Trackers;
using valviRel.ServiceLayer.Services;

namespace valviRel.UI.ExternalEmail
{
    using System.Threading.Tasks;

    public class UseCasesViewModel : ViewModelBase, IUseCasesViewModel
    {
        /// <summary>
        /// The only route to the compose view. It receives the template, or null when there is
        /// none, and the attachments to prefill.
        /// </summary>
        private readonly Func<Template, ExternalEmailHostViewModel.InitialAttachments, Task> _fnOpenEmailCompose;
        private readonly IExternalEmailService _externalEmailService;

        /// <summary>
        /// Static, so it is shared by all instances. Only the feedback command uses it; the other
        /// handlers call Tracker.Email() each time.
        /// </summary>
        private static readonly AnalyticsEmailTracker _tracker = DesktopAnalytics.Tracker.Email();

        public UseCasesViewModel(IUriOpenerService uriOpenerService,
            ISettingsService settingsService,
            IExternalEmailService externalEmailService,
            Func<Template, ExternalEmailHostViewModel.InitialAttachments, Task> fnOpenEmailCompose,
            Action openFeedbackWindow,
            bool shouldIncludePatientRecordButton,
            PrincipalSystemType clinicalSystemType)
        {
            _fnOpenEmailCompose = fnOpenEmailCompose;
            _externalEmailService = externalEmailService;

            ComposeCommand = new AsyncRelayCommand(async () =>
            {
                DesktopAnalytics.Tracker.Email().TrackClickedSpecificUseCase("Compose new message");
                // A null template with InitialAttachments.None starts an unprefilled message.
                await _fnOpenEmailCompose(null, ExternalEmailHostViewModel.InitialAttachments.None);
            });

            // For Unknown, the first label reads "Attach document for community referral". For any
            // other system, " from " plus the enum's description is inserted before " for".
            var clinicalSystemTypeText = clinicalSystemType == PrincipalSystemType.Unknown ? string.Empty : $@" from {clinicalSystemType.GetDescription()}";

            // The array order is the display order. Both referral entries share UseCase.Referral
            // and Files and differ only in their label. When shouldIncludePatientRecordButton is
            // false, the conditional puts null in the array. That null is passed to
            // FilterNotNullImmutableArray, whose result becomes Items.
            Items = new UseCaseOptionViewModel[]
            {
                _CreateUseCaseOption($"Attach document{clinicalSystemTypeText} for community referral", UseCase.Referral, ExternalEmailHostViewModel.InitialAttachments.Files,
                    "Line.Paperclip", BrushesHelper.Blue.Intensity25),
                _CreateUseCaseOption($"Attach document{clinicalSystemTypeText} for imaging referral", UseCase.Referral, ExternalEmailHostViewModel.InitialAttachments.Files,
                    "Line.Paperclip", BrushesHelper.Blue.Intensity25),
                shouldIncludePatientRecordButton ?
                    _CreateUseCaseOption("Create and attach patient record summary", UseCase.PatientRecordSummary, ExternalEmailHostViewModel.InitialAttachments.PatientRecordSummary,
                        "Line.Record", BrushesHelper.Blue.Intensity25)
                    : null,
                _CreateUseCaseOption("Pharmacy First Service", UseCase.PharmacyFirst, ExternalEmailHostViewModel.InitialAttachments.None, "Line.Medication",
                    BrushesHelper.Blue.Intensity25),
                _CreateUseCaseOption("Try with a test patient", UseCase.Test, ExternalEmailHostViewModel.InitialAttachments.None, "Line.Info", BrushesHelper.Purple.Intensity25),
            }.FilterNotNullImmutableArray();

            // Records the feedback click before invoking the caller's action.
            OpenFeedbackLinkOrWindow = new RelayCommand(() =>
            {
                _tracker.TrackClickedSendFeedback(false);
                openFeedbackWindow();
            });
        }

        public ImmutableArray<UseCaseOptionViewModel> Items { get; }

        public ICommand OpenFeedbackLinkOrWindow { get; }

        public ICommand ComposeCommand { get; }

        /// <summary>
        /// The lambda captures text, useCase and initialAttachments, so each option keeps its own
        /// values. The icon is always tinted Zinc, while brush sets only the background colour.
        /// </summary>
        private UseCaseOptionViewModel _CreateUseCaseOption(string text,
            UseCase useCase,
            ExternalEmailHostViewModel.InitialAttachments initialAttachments,
            string icon,
            System.Windows.Media.SolidColorBrush brush)
        {
            return new UseCaseOptionViewModel(
                _externalEmailService,
                useCase,
                new AsyncRelayCommand(async () =>
                {
                    // The analytics label is the visible text, so the two referral options are
                    // recorded separately even though they share a use case.
                    DesktopAnalytics.Tracker.Email().TrackClickedSpecificUseCase(text);
                    var getTemplateResult = await _externalEmailService.GetClinicianMessagingService().GetTemplateByUseCase(useCase);
                    var template = getTemplateResult.Success ? getTemplateResult.Template : null;
                    await _fnOpenEmailCompose(template, initialAttachments);
                }),
                text,
                SvgIconsHelper.GetIcon(icon, BrushesHelper.GreyScale.Zinc),
                brush);
        }
    }
}
