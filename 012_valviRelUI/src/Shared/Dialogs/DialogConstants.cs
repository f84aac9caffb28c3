/*
 * Holds the message shown when saving a preview file to the computer fails.
 */
namespace valviRel.UI.Shared.Dialogs
{
    public static class DialogConstants
    {
        public const string FailedToSaveAttachment = "Failed to save the preview file to your computer, please check that you have enough available memory";
    }
}
