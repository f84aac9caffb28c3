/*
 * Code-behind for the advice message editor: the constructor wires shared behaviours for text box
 * borders and cursor placement, preview key handlers pass focus between the message body and the
 * editable sign-off box, and every text edit tells the view model that typing is happening.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using System.Windows.Controls;
using System.Windows.Input;
using valviRel.Desktop.Shared.Chain.Extensions;
using valviRel.Desktop.Shared.Chain.Interfaces;
using Serilog;
using static valviRel.UI.MessagePatient.SmsMessageBoxCodeBehindBehaviour;

namespace valviRel.UI.MessagePatient
{
    public partial class AdviceMessageView
    {
        public AdviceMessageView()
        {
            // Must run before the behaviour calls, because the named text boxes are only created
            // when the XAML loads.
            InitializeComponent();

            AdviceMessageBoxCodeBehindBehaviour.RegisterAndBindTextBoxBorder(
                this,
                GeneratedHeaderTextBox,
                MessageTextBox,
                GeneratedLinksTextBox,
                EditableSignoffTextBox,
                FixedOrganisationNameTextBox);
            
            // Relies on MessageTextBox already existing and targets the view model's
            // TextMessageBody.
            AdviceMessageBoxCodeBehindBehaviour.OnDataContextChangedMoveSelectionAndCursorToTextMessageBody<AdviceMessageViewModel>(
                this,
                MessageTextBox,
                vm => vm.TextMessageBody);
        }

        private void MessageTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
            => this.OnPreviewPressDownShouldMoveDownIfAtBottom(e, MessageTextBox, EditableSignoffTextBox);

        /// <summary>
        /// Mirrors the handler above, pointing from the sign-off back up to the message body.
        /// </summary>
        private void EditableSignoffTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
            => this.OnPreviewPressUpShouldMoveUpIfAtTop(e, EditableSignoffTextBox, MessageTextBox);
        
        private void MessageTextBox_OnTextChanged(object sender, TextChangedEventArgs e)
            => _WithDataContext(m => m.setTyping());

 /// <summary>
 /// Routes the action through UIHelpers with this view's data context typed as
 /// AdviceMessageViewModel.
 /// </summary>
 private void _WithDataContext(Action<AdviceMessageViewModel> action)
 {
  UIHelpers.WithDataContextOf(this, action, false);
 }
    }
}
