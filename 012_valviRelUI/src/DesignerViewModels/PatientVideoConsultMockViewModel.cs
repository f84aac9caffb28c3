/*
 * Supplies fixed values for a video-consultation invite form. It inherits the send flow from
 * PatientSenderViewModel. The constructor fills the clinician info, the message text parts, a
 * video attachment and the letter-count brush, and ticks the desktop option. The overridden send
 * succeeds at once, and the profanity check always returns false.
 */
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using Valvirel.Library.Extensions;
using Valvirel.Library.Extensions.Analytics;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.MessagePatient;
using valviRel.UI.MessagePatient.Compose;
using valviRel.UI.PatientServices;
using valviRel.UI.Shared.Attachments;

namespace valviRel.UI.DesignerViewModels
{
	public class PatientVideoConsultMockViewModel : PatientSenderViewModel, IPatientVideoConsultViewModel
	{
		public bool DelayCheckboxState { get; set; } = true;
		/// <summary>
		/// The constructor never assigns this, so it keeps 100/612.
		/// </summary>
		public string TextMessageLetterInfoShort { get; } = "100/612";

		public override ISendBarViewModel SendBar { get; } = new SendBarMockViewModel();
		/// <summary>
		/// Typed as the base details view model but filled with the clinician-info subclass. Only
		/// MobileNumber is set on it.
		/// </summary>
		public PatientAdviceDetailsViewModel ClinicianInfo { get; }
		public string TextMessageGeneratedHeader { get; }
		public string TextMessageGeneratedVideoFooter { get; }
		public string TextMessageBody { get; set; }
		public AttachmentViewModel AttachmentLink { get; }
		public string TextMessageSignoff { get; set; }
		public Brush TextMessageLetterInfoBrush { get; }
		public string TextMessageTail { get; }
		public string TextMessageGeneratedLinks { get; }
		public bool SmartPhoneChecked { get; set; }
		public bool DesktopChecked { get; set; }

		/// <summary>
		/// Uses the same base arguments as the other sender forms: four defaults, a pre-send
		/// callback returning default, an observable emitting true once, and the design-time
		/// scheduler.
		/// </summary>
		public PatientVideoConsultMockViewModel() : base(default, default, default, default, new GetPreSendParams(() => default), AnalyticPropertyValue.AppOrigin.Desktop, Observable.Return(true), DesignTimeScheduler.Instance)
		{
			ClinicianInfo = new PatientAdviceDetailsClinicianInfoMockViewModel
			{
				MobileNumber = "07987654321"
			};
			TextMessageGeneratedHeader = "Please DO NOT reply to this email address as it will NOT be delivered to your healthcare provider";
			TextMessageGeneratedVideoFooter = "If you are having trouble accessing your video consultation invite and need technical help please contact us on support via https://support.example/en/";
			TextMessageBody = "Dear sir,\nYou are proper ill.";
			TextMessageSignoff = "Thanks!";
			TextMessageTail = "Blackwell and Partners Surgery";
			TextMessageGeneratedLinks = "Please click the link: app.example/help";
			AttachmentLink = AttachmentViewModel.CreateVideoAttachment();
			TextMessageLetterInfoBrush = BrushesHelper.Green.Intensity100;
			// Desktop starts checked and smartphone unchecked. Both are settable, and nothing here
			// keeps them exclusive.
			DesktopChecked = true;
			SmartPhoneChecked = false;
		}

		/// <summary>
		/// Returns an already completed succeeded Result, so a send never waits or fails.
		/// </summary>
		protected override Task<Result> _Send() => Task.FromResult(Result.Succeed());
		protected override bool _MessageContainsProfaneLanguage() => false;
	}
}
