/*
 * Enumerates title kinds, with Default as the zero value.
 */
namespace Valvirel.Desktop.PublicDto
{
    public enum PrincipalSystemTitle
    {
        Default,
        DidYouKnow,
        News,
        ToolTip
    }
}
