/*
 * Image file names for workflow summaries. PaperPlane's name contains a space, so it must match
 * the file name exactly.
 */
namespace valviRel.ServiceLayer.Services
{
    public static class WorkflowSummaryImageConstants
    {
        public const string Dove = "dove.png";
        public const string PaperPlane = "Paper plane.png";
        public const string iPhone = "iphone.png";
        public const string Sending = "send.png";
        public const string Rocket = "rocket.png";
        public const string Rating = "rating.png";
        public const string WingedEnvelope = "email-winged-envelope-outlined-sketch.png";
    }
}
