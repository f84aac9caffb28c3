/*
 * Names a workspace admin by name and email, both defaulting to empty.
 */
namespace Valvirel.Desktop.PublicDto
{
    public record WorkspaceAdminInfo
    {
        public string Name { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
    }
}
