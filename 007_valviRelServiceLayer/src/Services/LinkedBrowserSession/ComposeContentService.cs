/*
 * Holds the latest compose message text and the latest note content with its title as observable
 * values, each starting at null. Set methods push new values. Clear methods push null only when a
 * value is present. Dispose releases both holders.
 */
using System;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces.LinkedBrowserSession;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    public class ComposeContentService : IComposeContentService
    {
        private readonly LatestValueObservable<string?> _messageContent = LatestValueObservable.Create<string?>(initialValue: null);
        /// <summary>
        /// Content and title are stored together in one nullable tuple, so null means no note is
        /// pending and a single update replaces both parts at once.
        /// </summary>
        private readonly LatestValueObservable<(string noteContent, string noteTitle)?> _noteContentAndTitle = LatestValueObservable.Create<(string noteContent, string noteTitle)?>(initialValue: null);

        public IObservable<string?> ObservableMessageContent()
        {
            return _messageContent.GetObservable();
        }

        public IObservable<(string noteContent, string noteTitle)?> ObservableNoteContent()
        {
            return _noteContentAndTitle.GetObservable();
        }

        public void SetMessageContent(string messageContent)
        {
            _messageContent.Update(messageContent);
        }

        public void SetNoteContent(string noteContent, string noteTitle)
        {
            _noteContentAndTitle.Update((noteContent, noteTitle));
        }

        public void ClearMessageContent()
        {
            // The null check prevents repeated clears from sending extra null updates to
            // subscribers when nothing is stored.
            if (_messageContent.LatestValue is not null)
            {
                _messageContent.Update(null);
            }
        }

        public void ClearNoteContent()
        {
            if (_noteContentAndTitle.LatestValue is not null)
            {
                _noteContentAndTitle.Update(null);
            }
        }

        public void Dispose()
        {
            _messageContent.Dispose();
            _noteContentAndTitle.Dispose();
        }
    }
}
