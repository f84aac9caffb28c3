/*
 * Declares one factory method per web view kind. Ambient scribe and dictation return their own
 * processor interfaces, while inbox, compose, directory and HCP compose return IMessageProcessor.
 */
using valviRel.ServiceLayer.Services.LinkedBrowserSession;

namespace valviRel.ServiceLayer.Interfaces.LinkedBrowserSession
{
    public interface IMessageProcessorFactory
    {
        IMessageProcessor CreateForInbox();
        IMessageProcessor CreateForCompose();
        IMessageProcessor CreateForDirectory();
        IAmbientScribeMessageProcessor CreateForAmbientScribe();
        IDictationMessageProcessor CreateForDictation();
        IMessageProcessor CreateForHcpCompose();
    }
}
