/*
 * View model for the prompt asking a user to join a workspace; its command runs an action supplied
 * by the caller.
 */
using System;
using System.Windows.Input;

namespace valviRel.UI.ChainWarnings
{
    public class PromptUserToJoinWorkspaceViewModel : ViewModelBase
    {
        public PromptUserToJoinWorkspaceViewModel(Action promptUserToJoinWorkspaceAction,
            string userAccountName, string organisationName)
        {
            UserName = userAccountName;
            OrganisationName = organisationName;
            // The method group is bound here, so a null action fails when the view model is built,
            // not when the command runs.
            PromptUserToJoinWorkspaceCommand = new RelayCommand(promptUserToJoinWorkspaceAction.Invoke);
        }

        public string UserName { get; }
        public string OrganisationName { get; }
        public ICommand PromptUserToJoinWorkspaceCommand { get; }
    }
}
