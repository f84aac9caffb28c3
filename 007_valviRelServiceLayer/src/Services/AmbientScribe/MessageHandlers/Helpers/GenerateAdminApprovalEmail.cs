using Valvirel.Desktop.PublicDto;

namespace valviRel.ServiceLayer.Services.AmbientScribe.MessageHandlers.Helpers;

/// <summary>
/// Provides functionality to generate an email for requesting admin approval for access to Valvirel Scribe.
/// </summary>
public static class GenerateAdminApprovalEmail
{
    /// <summary>
    /// The first placeholder comes straight after "Hello" with no space, because the replacement
    /// value starts with its own space.
    /// </summary>
    private const string EmailTemplate = @"Hello[Valvirel Admin's name],

[User name] has been testing Valvirel Scribe and would like to request full access to start using it with patients.

Scribe is our new AI note and document generator that helps clinicians by:
- Reducing administrative time: It transcribes consultations and instantly generates structured notes, which can then be quickly converted into onward documents.
- Enhancing patient focus: Clinicians can dedicate more attention to patients during consultations, as the system handles note-taking.

To give your practice full access, you'll need to open Scribe, accept the terms and review the governance information.

Take care,
The Valvirel Team

Got a question? Find answers or chat to us via our Help Centre: https://support.example";

    public const string EmailSubject = "Request for Valvirel Scribe Access";

    /// <summary>
    /// Generates the email body based on the provided Valvirel admins and user's name. If only one admin is provided
    /// their name will be included in the email body. If no admins are provided just the user's name will be included
    /// </summary>
    /// <param name="admins">An array of <see cref="WorkspaceAdminInfo"/> representing the One or more Valvirel administrators.</param>
    /// <param name="userFullName">The full name of the user requesting access.</param>
    /// <returns>The generated email body as a string.</returns>
    public static string GetEmailBody(WorkspaceAdminInfo[] admins, string userFullName)
    {
        // Only a single admin gives a named greeting. With none or several, the line reads just
        // "Hello,". For example, one admin named Sam produces "Hello Sam,".
        var adminName = admins.Length == 1 ? $" {admins[0].Name}" : string.Empty;
        // Replace swaps every occurrence of the placeholder. A null userFullName removes the user
        // placeholder.
        return EmailTemplate
            .Replace("[Valvirel Admin's name]", adminName)
            .Replace("[User name]", userFullName);
    }
}
