/*
 * Builds the content of the disclaimer screen as paragraphs of text segments. Two segments in the
 * first paragraph are links that open documents through the URI opener service. The view model
 * also records whether the user ticked the checkbox, and the done command passes that tick state
 * to the caller's callback. The constructor flags decide whether the checkbox and the command are
 * shown.
 */
using System;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI.Shared;
using JetBrains.Annotations;

namespace valviRel.UI.Guide
{
	public class DisclaimerViewModel : ViewModelBase
	{
		/// <summary>
		/// Starts false. It changes only through DisclaimerSeen when the checkbox is bound and
		/// ticked.
		/// </summary>
		private bool _disclaimerSeen;
		
		public DisclaimerViewModel([NotNull] IUriOpenerService uriOpenerService, [NotNull] Action<bool> onFinish, bool showTickbox, bool showCommand)
		{
			var _OpenTermsAndConditions = new Action(uriOpenerService.OpenTermsAndConditions);
			var _OpenDataProcessingAgreement = new Action(uriOpenerService.OpenDataProcessingAgreement);

			// Each inner array is one paragraph. A plain paragraph holds a single text segment,
			// and every segment is converted with TextSegmentViewModel.FromTextSegment.
			Items = new[]
			{
				new[] { _Text("valviRel Desktop is provided according to the "), _Link("Terms and Conditions on our website", _OpenTermsAndConditions), _Text(". By using valviRel Desktop, you are instructing valviRel to process data as described in the "), _Link("Data Processing Agreement on our website", _OpenDataProcessingAgreement), _Text(".") },
				_TextLine("valviRel provides no guarantees of the delivery of messages, and as such users should not rely on valviRel Desktop to send critical information. valviRel takes no responsibility for the SMS number used, and users should ensure that they are messaging the correct person with the appropriate level of consent for the message that they are sending."),
				_TextLine("valviRel Desktop should only ever be used to support rather than replace clinical knowledge, judgement and expertise. Users should only make decisions that they would be comfortable making without the software."),
				_TextLine("valviRel take no responsibility for the appropriateness, completeness, delivery or accuracy of the information returned, messages sent or decisions made using the software. This remains with the user."),
				_TextLine("Please report all bugs and errors as soon as possible via the feedback option.")
			}.ToImmutableArray(x => x.ToImmutableArray(TextSegmentViewModel.FromTextSegment));
			ShowCheckbox = showTickbox;
			ShowDoneCommand = showCommand;
			// The lambda reads the field when the command runs, not when it is built, so the
			// callback always gets the latest tick state.
			DoneCommand = new RelayCommand(() => onFinish(_disclaimerSeen));
		}
		
		[NotNull]
		public System.Collections.Immutable.ImmutableArray<System.Collections.Immutable.ImmutableArray<TextSegmentViewModel>> Items { get; }
		
		public bool ShowCheckbox { get; }
		
		public bool DisclaimerSeen
		{
			get => _disclaimerSeen;
			set => SetProperty(ref _disclaimerSeen, value);
		}

		public bool ShowDoneCommand { get; }

		[NotNull]
		public RelayCommand DoneCommand { get; }

		/// <summary>
		/// The same text is passed as both string arguments of CreateComplete.
		/// </summary>
		private static TextSegment _Link(string text, Action action)
			=> TextSegment.CreateComplete(text, text, action);

		private static TextSegment[] _TextLine(string text)
			=> new[]{TextSegment.CreateTextOnly(text)};

		private static TextSegment _Text(string text)
			=> TextSegment.CreateTextOnly(text);
	}
}
