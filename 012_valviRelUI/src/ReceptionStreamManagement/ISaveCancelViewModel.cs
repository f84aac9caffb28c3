/*
 * Declares a save spinner button, its error text and a cancel command;
 * IReceptionStreamItemEditViewModel exposes it as SaveCancel.
 */
using valviRel.UI.Shared;
using PropertyChanged;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace valviRel.UI.ReceptionStreamManagement
{
    public interface ISaveCancelViewModel
    {
        ButtonSpinnerViewModel SaveButton { get; }
        string SaveError { get; }
        System.Windows.Input.ICommand CancelCommand { get; }
    }
}
