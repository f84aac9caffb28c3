using System;
using System.Threading.Tasks;

namespace valviRel.UI.Toolbar
{
    /// <summary>
    /// The message-patient row of the toolbar: the connection warning or error, or a loading row
    /// while a patient or the workspace loads.
    /// </summary>
    public class MessagePatientToolbarItemViewModel : ToolbarItemViewModel
    {
        public MessagePatientToolbarItemViewModel(string title, string helperText, string toolTip, string linkText, bool showIsLoading, ItemType itemType, Func<Task> onChoose)
            : base(title, helperText, toolTip, linkText, showIsLoading, itemType, onChoose)
        {
        }

        public static MessagePatientToolbarItemViewModel WithLoadingMessage(string message, Func<Task> onChoose) =>
            new MessagePatientToolbarItemViewModel(message, string.Empty, string.Empty, null, true, ItemType.Loading, onChoose);

        public static MessagePatientToolbarItemViewModel Connecting(Func<Task> onChoose) =>
            WithLoadingMessage("Connecting...", onChoose);
    }
}
