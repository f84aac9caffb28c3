/*
 * Contract for a dialog that hosts a current view model, with topmost and view-reuse flags.
 */
namespace valviRel.UI.Shared.Dialogs
{
    public interface ICustomDialogViewModel
    {
        ViewModelBase CurrentViewModel { get; }
        bool Topmost { get; }
        bool UseExistingView { get; }
    }
}
