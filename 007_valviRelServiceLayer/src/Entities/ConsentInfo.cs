/*
 * One consent entry holding a yes-or-no answer and a message; ModeConsent.GetAggregate reads
 * HasConsented across a list of these.
 */
namespace valviRel.ServiceLayer.Entities
{
    /// <summary>
    /// A communication consent entry
    /// </summary>
    public class ConsentInfo
    {
        public ConsentInfo(bool hasConsented, string message)
        {
            HasConsented = hasConsented;
            Message = message;
        }

        public bool HasConsented { get; }
        public string Message { get; }
    }
}
