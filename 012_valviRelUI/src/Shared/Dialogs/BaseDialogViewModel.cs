/*
 * Base for dialog view models that records which button closed the dialog; Result stays null until
 * SetResult runs, and a later call overwrites it after logging a Serilog warning.
 */
using MahApps.Metro.Controls.Dialogs;

namespace valviRel.UI.Shared.Dialogs
{
    public abstract class BaseDialogViewModel : ViewModelBase, IBaseDialogViewModel
    {
        public MessageDialogResult? Result { get; private set; }

        public void SetResult(MessageDialogResult result)
        {
            if (Result.HasValue)
            {
                Serilog.Log.Warning(
                    "BaseDialogViewModel: Result is already set (Current: {CurrentResult}, Updated: {UpdatedResult})",
                    Result, result);
            }

            Result = result;
        }
    }
}
