/*
 * Wraps a button image, its command, and visibility and enabled flags.
 */
using valviRel.UI.Shared;
using System.Windows.Input;

namespace valviRel.UI.MessagePatient
{
    public interface IPatientAdviceButtonViewModel
    {
        ButtonImageViewModel Button { get; }
        ICommand Command { get; }
        bool Visible { get; }
        bool Enabled { get; }
    }
}
