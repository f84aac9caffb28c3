/*
 * Wraps an optional organisation together with a flag saying whether the user should be prompted
 * to join that workspace.
 */
namespace Valvirel.Desktop.PublicDto;

#nullable enable

using valviRel.Shared.DTO;

public class ValviRelOrganisationWrapper
{
    public ValviRelOrganisation? Workspace { get; set; }
    public bool PromptUserToJoinWorkspace { get; set; }

    /// <summary>
    /// Copies both arguments into a new wrapper; a null organisation is accepted and stored as
    /// null.
    /// </summary>
    public static ValviRelOrganisationWrapper Create(ValviRelOrganisation? valviRelOrganisation,
        bool promptUserToJoinWorkspace)
    {
        return new ValviRelOrganisationWrapper
        {
            Workspace = valviRelOrganisation, PromptUserToJoinWorkspace = promptUserToJoinWorkspace
        };
    }
}
