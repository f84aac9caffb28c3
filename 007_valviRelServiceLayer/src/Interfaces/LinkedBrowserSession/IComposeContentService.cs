/*
 * Declares a disposable store of compose content, holding message text and a note content and
 * title pair, each settable, clearable and observable.
 */
using System;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IComposeContentService : IDisposable
    {
        IObservable<string> ObservableMessageContent();

        void SetMessageContent(string messageContent);

        void ClearMessageContent();

        /// <summary>
        /// The tuple is nullable, so the stream can carry null as well as a note.
        /// </summary>
        IObservable<(string noteContent, string noteTitle)?> ObservableNoteContent();

        void SetNoteContent(string noteContent, string noteTitle);

        void ClearNoteContent();
    }
}
