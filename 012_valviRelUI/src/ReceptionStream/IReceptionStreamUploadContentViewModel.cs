/*
 * Declares an upload form: a settable file path, loading and submitting flags, a message with its
 * brush, an error flag, the ContentCommitsViewModel for the content and a submit button.
 */
using valviRel.UI.ReceptionStreamManagement;
using valviRel.UI.Shared;
using valviRel.UI.Upload;
using System.Windows.Media;

namespace valviRel.UI.ReceptionStream
{
    public interface IReceptionStreamUploadContentViewModel
    {
        string FilePath { get; set; }
        bool IsLoading { get; }
        string UploadMessage { get; }
        Brush UploadMessageBrush { get; }
        ContentCommitsViewModel CommitsModel { get; }
        bool ShowOrganisationSubmit { get; }
        bool IsErrorVisible { get; }
        bool IsSubmitting { get; }
        ButtonViewModel Submit { get; }
    }
}
