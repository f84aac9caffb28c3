/*
 * Shows the upload content view while it is submitting and displaying an error, with a sample file
 * path and target organisation. The constructor wires ContentCommitsViewModel with one batch of
 * server commits and one batch of local commands. Rx's ToObservable wraps each batch, so each
 * observable emits that single element and then completes. The callbacks return no display
 * commands, finish at once and report success.
 */
using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;
using System.Reactive.Linq;
using System.Windows.Media;
using valviRel.UI.ReceptionStream;
using valviRel.UI.ReceptionStreamManagement;
using valviRel.UI.Shared;

namespace valviRel.UI.DesignerViewModels
{
    public class ReceptionStreamUploadContentMockViewModel : IReceptionStreamUploadContentViewModel
    {
        public string FilePath { get; set; } = @"C:\User\SomeUser\Downloads\Content.xlsx";
        public string UploadMessage { get; } = @"Some Error";
        public Brush UploadMessageBrush { get; } = BrushesHelper.Red.Intensity100;
        public bool IsErrorVisible { get; } = true;
        public int? TargetOrganisationId { get; set; } = 5;
        public bool IsSubmitting { get; } = true;
        public ButtonViewModel Submit { get; } = new ButtonViewModel(null, true, "Submit Change");

        public ReceptionStreamUploadContentMockViewModel()
        {
            CommitsModel = new ContentCommitsViewModel(
                ImmutableArray.Create(ContentCommitsMockViewModel.CreateServerCommits())
                    .ToObservable(),
                ImmutableArray.Create(ContentCommitsMockViewModel.CreateLocalCommands()).ToObservable(),
                _ => ImmutableArray<ContentCommandDisplay>.Empty,
                () => Task.CompletedTask,
                _ => Task.FromResult(Valvirel.Library.Extensions.Result.Succeed()));
        }

        public bool IsLoading { get; }
        public ContentCommitsViewModel CommitsModel { get; }
        /// <summary>
        /// Fixed at true, so the organisation submit option is always shown as available in this
        /// mock.
        /// </summary>
        public bool ShowOrganisationSubmit => true;
    }
}
