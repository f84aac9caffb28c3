/*
 * Scheduled message editor: keeps its input AdviceMessage, wraps an advice message view model and
 * offers a remove command. Update takes a new message and tail. The editor is disposable.
 */
using valviRel.ServiceLayer.Entities;
using System;
using System.Windows.Input;

namespace valviRel.UI.MessagePatient
{
    public interface IScheduledMessageEditorViewModel : IDisposable
    {
        AdviceMessage InputMessage { get; }
        string TextMessageTitle { get; }
        ICommand RemoveMessageCommand { get; }
        IAdviceMessageViewModel AdviceMessage { get; }

        void Update(AdviceMessage scheduledMessage, string messageTail);
    }
}
