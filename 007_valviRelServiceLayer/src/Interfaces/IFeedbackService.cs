/*
 * Declares one asynchronous call that sends feedback text tagged with a FeedbackType and returns a
 * Result.
 */
using System.Threading.Tasks;
using valviRel.ServiceLayer.Entities;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Interfaces
{
    public interface IFeedbackService
    {
        Task<Result> SendFeedback(string text, FeedbackType feedbackType);
    }
}
