/*
 * Outbound payload carrying the compose note's text and title to subscribers.
 */
namespace valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

public class SubscribeComposeNoteContentResponse(string noteContent, string noteTitle)
{
    public string NoteContent { get; set; } = noteContent;

    public string NoteTitle { get; set; } = noteTitle;
}
