/*
 * Code-behind for a quick-reply message editor built from stacked text boxes. The constructor
 * loads the markup and passes the boxes to the shared border behaviour. Two key handlers let Up
 * and Down carry the caret between the message box and the editable sign-off.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using valviRel.Shared.Extensions;

namespace valviRel.UI.MessagePatient
{
    public partial class QuickReplyFloreyView : UserControl
    {
        public QuickReplyFloreyView()
        {
            InitializeComponent();
            // No email footer is passed, so the fixed organisation name box is treated as the
            // bottom of the stack and gets the rounded bottom corners.
            SmsMessageBoxCodeBehindBehaviour.RegisterAndBindTextBoxBorder(this, GeneratedHeaderTextBox, MessageTextBox, GeneratedLinksTextBox, EditableSignoffTextBox, FixedOrganisationNameTextBox);
        }

        private void MessageTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.OnPreviewPressDownShouldMoveDownIfAtBottom(e, MessageTextBox, EditableSignoffTextBox);
        }

        private void EditableSignoffTextBox_OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.OnPreviewPressUpShouldMoveUpIfAtTop(e, EditableSignoffTextBox, MessageTextBox);
        }
    }
}
