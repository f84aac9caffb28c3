/*
 * Declares editable computer location and telephone extension fields, a submit spinner button and
 * the error text from submitting.
 */
using valviRel.UI.FindSettings;
using valviRel.UI.Shared;
using PropertyChanged;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace valviRel.UI.Settings
{
    public interface IMachineDetailsViewModel
    {
        string ComputerLocation { get; set; }
        string TelephoneExtension { get; set; }
        ButtonSpinnerViewModel SubmitChange { get; }
        string SubmitError { get; }
    }
}
