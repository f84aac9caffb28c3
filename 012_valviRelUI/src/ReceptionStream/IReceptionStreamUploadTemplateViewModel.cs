/*
 * Declares a template upload form with a settable file path and national codes, a message and
 * brush, error and submitting flags, and a submit button; it has no commits model.
 */
using valviRel.UI.ReceptionStreamManagement;
using valviRel.UI.Shared;
using System.Windows.Media;

namespace valviRel.UI.ReceptionStream
{
    public interface IReceptionStreamUploadTemplateViewModel
    {
        string FilePath { get; set; }
        string NationalCodes { get; set; }
        string UploadMessage { get; }
        Brush UploadMessageBrush { get; }
        bool IsErrorVisible { get; }
        bool IsSubmitting { get; }
        ButtonViewModel Submit { get; }
    }
}
