/*
 * Condition selector contract: an autocomplete box, a settable selected link and a flag that
 * controls whether that link is shown.
 */
using valviRel.UI.MessagePatient.Compose;


namespace valviRel.UI.MessagePatient
{
    public interface IMessagePatientConditionSelectorViewModel
    {
        LinkSelectorAutoCompleteTextBoxViewModel AutoComplete { get; }
        bool ShowSelectedLink { get; }
        MessageLinkComposeItemViewModel SelectedLink { get; set; }
    }
}
