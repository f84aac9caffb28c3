/*
 * Declares the commit step for edited content: server commits, local commands, a discard button, a
 * settable commit comment, and a submit spinner button with its error text and visibility flag.
 */
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;
using PropertyChanged;
using System.Collections.Immutable;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

namespace valviRel.UI.ReceptionStreamManagement
{
    public interface IContentCommitsViewModel
    {
        ServerCommitsViewModel ServerCommits { get; }
        LocalCommandsViewModel LocalCommands { get; }
        ButtonViewModel DiscardChangesButton { get; }
        string CommitComment { get; set; }
        valviRel.UI.Shared.ButtonSpinnerViewModel SubmitChanges { get; }
        bool ShowSubmitError { get; }
        string SubmitError { get; }
    }
}
