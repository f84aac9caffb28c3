/*
 * Derives from the patient sender view model and fills every self-book message field with sample
 * text, so the self-book view can render without services. The base receives nulls for its
 * dependencies, the toolbar app origin, and an observable that emits true once and completes.
 * Sending succeeds at once, and the profanity check reports no profane language.
 */
using Valvirel.Library.Extensions;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions.Analytics;
using valviRel.UI.Shared.Attachments;
using System.Collections.Immutable;
using System;
using valviRel.UI.MessagePatient;
using valviRel.UI.MessagePatient.Compose;
using valviRel.Desktop.Shared.Extensions;

namespace valviRel.UI.DesignerViewModels
{
    public class PatientSelfBookMockViewModel : PatientSenderViewModel, IPatientSelfBookViewModel
    {
        public PatientSelfBookMockViewModel()
            : base(
                null, null,
                null, null, null, AnalyticPropertyValue.AppOrigin.Toolbar,
                Observable.Return(true), null
            )
        {
            TextMessageBody = "Dear Sir,\nYou are proper ill. Please book an appointment";
            TextMessageGeneratedLinks = "Please click the link: selfbook.example/help";
            // The slot window runs from the moment of construction to 42 days later, a six-week
            // span; Now is read twice, so the two ends can differ by a few ticks beyond the 42
            // days. The clinician names are one inner array holding two names.
            AttachmentLink = AttachmentViewModel.CreateAppointmentBookingAttachment(
                    SlotsAvailable: false,
                    SelectedSlotType: "DemoSlotType",
                    AvailableSlotTypesDisplayText: "7 DAYS",
                    OpenSlotSelectionWindow: () => { },
                    AvailableAppointmentsModified: false,
                    TargetOdsName: "ODS Name",
                    AvailableClinicianDisplayNames: ImmutableArray.Create(ImmutableArray.Create("Dr A", "Dr B")),
                    (DateTimeOffset.Now, DateTimeOffset.Now.AddDays(42))
                );
            TextMessageSignoff = "All the best.";
            TextMessageTail = "Riverside Surgery";
            TextMessageLetterInfoBrush = BrushesHelper.Green.Intensity100;
            // Assigned in the constructor since SendBar overrides a get-only base property.
            SendBar = new SendBarMockViewModel();
        }

        protected override bool _MessageContainsProfaneLanguage()
        {
            return false;
        }

        /// <summary>
        /// Returns an already completed task holding a successful Result, so no message leaves the
        /// mock.
        /// </summary>
        protected override Task<Result> _Send()
        {
            return Task.FromResult(Result.Succeed());
        }

        public string TextMessageBody { get; set; }

        public System.Windows.Media.Brush TextMessageLetterInfoBrush { get; }

        public string TextMessageTail { get; }

        public string TextMessageGeneratedLinks { get; }

        public string TextMessageSignoff { get; set; }

        public override ISendBarViewModel SendBar { get; }
        public AttachmentViewModel AttachmentLink { get; }
    }
}
