/*
 * Lists three login steps, with implicit enum values 0, 1 and 2.
 */
namespace valviRel.UI.DesignerViewModels
{
    public enum LoginMockViewModelState
    {
        ContinueWithSso,
        ChoosePasswordOrPasswordless,
        MagicLinkRequestedStep,
    }
}
