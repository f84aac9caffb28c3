/*
 * Drives the manual content upload screen. Setting FilePath asks the reception stream service to
 * load that file, and Submit commits the loaded local changes with a message naming the file. The
 * service's local-command stream is published once and shared between the Submit button and a
 * ContentCommitsViewModel. The button is enabled only while commands exist; the commits model also
 * gets the server commit stream and callbacks for discarding or committing. Both streams are
 * observed on the dispatcher scheduler, so property updates happen on the UI thread. Disposing
 * tears down the commits model, the Submit subscription and the published connection together.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Media;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI.ReceptionStreamManagement;
using valviRel.UI.Shared;

namespace valviRel.UI.ReceptionStream
{
    public class ReceptionStreamUploadContentViewModel : ViewModelBase, IReceptionStreamUploadContentViewModel, IDisposable
    {
        private readonly IReceptionStreamService _receptionStreamService;

        private string _filePath;
        private bool _isLoading;

        private string _uploadMessage;
        private Brush _uploadMessageBrush;
        private bool _isSubmitting;
        private readonly IDisposable _disposable;

        public ReceptionStreamUploadContentViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            IReceptionStreamService receptionStreamService,
            Action fnCloseOpenReasonWindows,
            Func<Task<bool>> fnCanDiscardChanges)
        {
            _receptionStreamService = receptionStreamService;
            _filePath = "";
            _uploadMessage = "";
            _uploadMessageBrush = Brushes.Transparent;

            // Submit starts enabled; once the published local commands connect, each emission
            // resets Enabled from whether any local commands exist.
            Submit = new ButtonViewModel(new AsyncRelayCommand(_UploadContent), true, "Submit Change");

            var commits = receptionStreamService.GetObservableServerCommits().ObserveOn(schedulerProvider.Dispatcher);

            // Publish makes one shared subscription to the service stream, so the Submit
            // subscription and the commits model see the same emissions instead of each
            // subscribing to the service separately.
            var publishedCommands = receptionStreamService.GetObservableLocalCommands()
                                                          .ObserveOn(schedulerProvider.Dispatcher)
                                                          .Publish();

            var subSubmit = publishedCommands
                           .Subscribe(local => Submit.Enabled = local.Any());

            var commitsModel = new ContentCommitsViewModel(commits,
                                                           publishedCommands,
                                                           receptionStreamService.GetCommandsForCommit,
                                                           async () =>
                                                           {
                                                               // If fnCanDiscardChanges returns false, local
                                                               // changes are left untouched.
                                                               if (await fnCanDiscardChanges())
                                                               {
                                                                   _receptionStreamService.DiscardLocalChanges();
                                                               }
                                                           },
                                                           comment =>
                                                           {
                                                               // Open reason windows are closed before committing
                                                               // with the comment supplied by the commits model.
                                                               fnCloseOpenReasonWindows();
                                                               return _receptionStreamService.CommitChanges(comment);
                                                           });

            CommitsModel = commitsModel;

            // Connect runs only after subSubmit is attached and the commits model has been given
            // the published sequence, so values pushed at connection reach both; the returned
            // handle lets disposal stop the shared subscription.
            var connect = publishedCommands.Connect();

            _disposable = Disposable.Create(() =>
                                            {
                                                commitsModel.Dispose();
                                                subSubmit.Dispose();
                                                connect.Dispose();
                                            });
        }

        public string FilePath
        {
            get => _filePath;
            set => SetPropertyWithActionTask(ref _filePath, value, _OnFilePathChange);
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set => SetProperty(ref _isLoading, value);
        }

        public string UploadMessage
        {
            get => _uploadMessage;
            // IsErrorVisible is computed from UploadMessage, so it is re-announced on each change;
            // it is true for any non-blank text, including a success message.
            private set => SetPropertyWithAction(ref _uploadMessage, value, _ => OnPropertyChangedExplicit(nameof(IsErrorVisible)));
        }

        public Brush UploadMessageBrush
        {
            get => _uploadMessageBrush;
            private set => SetProperty(ref _uploadMessageBrush, value);
        }

        public bool ShowOrganisationSubmit => false;

        public bool IsErrorVisible => !UploadMessage.IsNullEmptyOrWhiteSpace();

        public ContentCommitsViewModel CommitsModel { get; }

        public bool IsSubmitting
        {
            get => _isSubmitting;
            private set => SetProperty(ref _isSubmitting, value);
        }

        public ButtonViewModel Submit { get; }

        public void Dispose() => _disposable?.Dispose();

        /// <summary>
        /// The message is cleared before loading. On success it stays empty so nothing shows, and
        /// on failure the service's error is shown in red.
        /// </summary>
        private async Task _OnFilePathChange(string filePath)
        {
            _SetUploadMessage(true, "", "");
            IsLoading = true;
            var result = await _receptionStreamService.LoadManualContent(filePath);
            IsLoading = false;
            _SetUploadMessage(result.Success, "", result.Error);
        }

        private void _SetUploadMessage(bool isSuccess, string success, string error)
        {
            UploadMessage = isSuccess ? success : error;
            UploadMessageBrush = isSuccess ? BrushesHelper.Green.Intensity130 : BrushesHelper.Red.Intensity100;
        }

        private async Task _UploadContent()
        {
            var existingText = Submit.Text;
            Submit.Enabled = false;
            Submit.Text = "";
            IsSubmitting = true;

            var commitDetails = $"Uploaded file '{FilePath}'";
            // CommitChanges runs on a thread-pool thread via Task.Run; after the await the button
            // gets its saved text back and is re-enabled.
            var submitResult = await Task.Run(() => _receptionStreamService.CommitChanges(commitDetails));
            var isSuccess = submitResult.Success;
            IsSubmitting = false;
            Submit.Text = existingText;
            Submit.Enabled = true;

            _SetUploadMessage(isSuccess, "Upload Succeeded", submitResult.Error);

            if (isSuccess)
            {
                // The field is written directly, bypassing the setter, so clearing the path after
                // a successful upload does not start another load through _OnFilePathChange; the
                // explicit notification still refreshes the view.
                _filePath = "";
                OnPropertyChangedExplicit(nameof(FilePath));
            }
        }
    }
}
