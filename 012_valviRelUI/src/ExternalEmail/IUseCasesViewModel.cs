/*
 * Use-case picker contract: an immutable list of options, a feedback command and a compose
 * command.
 */
using System.Collections.Immutable;
using System.Windows.Input;

namespace valviRel.UI.ExternalEmail;

public interface IUseCasesViewModel
{
    ImmutableArray<UseCaseOptionViewModel> Items { get; }
    ICommand OpenFeedbackLinkOrWindow { get; }

    ICommand ComposeCommand { get; }
}
