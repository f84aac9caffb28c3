/*
 * Declares the edit form for a reception stream item: reason and comment text, search terms as
 * text boxes with commands, two entity selections named Appropriate and NotAppropriate, a
 * visibility choice from its option list, a preview command and the ISaveCancelViewModel controls.
 */
using System.Collections.Generic;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;

namespace valviRel.UI.ReceptionStreamManagement
{
    public interface IReceptionStreamItemEditViewModel
    {
        string Reason { get; set; }
        IEnumerable<TextBoxWithCommandViewModel> SearchTerms { get; }
        string Comment { get; set; }
        bool EntitiesEnabled { get; }
        EntitySelectionViewModel Appropriate { get; }
        EntitySelectionViewModel NotAppropriate { get; }
        ContentVisibleOption WhoCanSee { get; set; }
        System.Collections.Immutable.ImmutableArray<ContentVisibleOption> WhoCanSeeOptions { get; }
        System.Windows.Input.ICommand PreviewCommand { get; }
        ISaveCancelViewModel SaveCancel { get; }
    }
}
