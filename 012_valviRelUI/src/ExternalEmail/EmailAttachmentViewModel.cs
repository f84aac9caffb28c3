/*
 * Exposes an attachment's file name for display, and a command that opens the attachment through
 * the chain web app service. Only the id and the extension are sent.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using valviRel.ServiceLayer.Interfaces;

namespace valviRel.UI.ExternalEmail
{
    public class EmailAttachmentViewModel
    {
        public EmailAttachmentViewModel(IChainWebAppService chainWebAppService, string attachmentId, string fileName)
        {
            DisplayName = fileName;
            OpenInBrowser = new RelayCommand(() => _OpenEmailAttachment(chainWebAppService, attachmentId, fileName));
        }

        public string DisplayName { get; }

        public ICommand OpenInBrowser { get; }

        private static Task<bool> _OpenEmailAttachment(IChainWebAppService chainWebAppService, string attachmentId, string fileName)
        {
            // Captures 1 to 6 word characters after the final dot. For example, "scan.report.pdf"
            // becomes "attachment.pdf", while "notes" or a 7-character extension becomes plain
            // "attachment".
            var fileExtensionMatch = Regex.Match(fileName, @"\.(\w{1,6})$");

            var fileNameAndExtension = fileExtensionMatch.Success ? $"attachment.{fileExtensionMatch.Groups[1]}" : "attachment";
            return chainWebAppService.OpenEmailAttachment(attachmentId, fileNameAndExtension);
        }
    }
}
