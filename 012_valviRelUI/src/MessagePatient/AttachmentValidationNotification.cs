namespace valviRel.UI.Shared.Attachments
{
    /// <summary>
    /// Sent by an attach-file control each time an attachment workflow starts (true) or ends
    /// (false), so a compose view can hold back sending while one is running.
    /// </summary>
    public class AttachmentValidationNotification
    {
        public static readonly AttachmentValidationNotification NoWorkflowInProgress = new AttachmentValidationNotification(false);

        public AttachmentValidationNotification(bool hasWorkflowInProgress)
        {
            HasWorkflowInProgress = hasWorkflowInProgress;
        }

        public bool HasWorkflowInProgress { get; }
    }
}
