using System;
using System.Collections.Immutable;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows;
using Valvirel.Library.Extensions;
using valviRel.UI.Shared.Dialogs;

namespace valviRel.UI.Shared.Attachments
{
    /// <summary>
    /// The attach-from-provider dialog: lists the patient's documents in the clinical system, with
    /// the already attached ones ticked; Attach hands every row to the caller (ticked rows are
    /// attached, unticked attached rows removed).
    /// </summary>
    public class AttachFilesFromProviderViewModel : BaseDialogViewModel, IAttachFilesFromProviderViewModel, IDisposable
    {
        private const string _helpUrl = "https://support.example/en/articles/cannot-attach-documents";
        private readonly ImmutableArray<string> _attachedDocumentIds;
        private readonly Func<ImmutableArray<AttachmentFromProviderViewModel>, Task> _onAttach;
        private readonly IDisposable _subscription;
        private ImmutableArray<AttachmentFromProviderViewModel> _files = ImmutableArray<AttachmentFromProviderViewModel>.Empty;
        private bool _isLoading = true;
        private string _message;
        private bool _displayGetHelpButton;

        public AttachFilesFromProviderViewModel(
            IDesktopSchedulerProvider schedulerProvider,
            ISystemCalls systemCalls,
            AttachmentsFromProvider attachmentsFromProvider,
            string systemProviderName,
            ImmutableArray<string> attachedDocumentIds,
            Func<ImmutableArray<AttachmentFromProviderViewModel>, Task> onAttach,
            string context)
        {
            _attachedDocumentIds = attachedDocumentIds;
            _onAttach = onAttach;
            Heading = $"Attaching from {systemProviderName}";
            AttachButton = new ButtonViewModel(new AsyncRelayCommand(_OnAttach), "Attach", enabled: false);
            CancelButton = new ButtonViewModel(new RelayCommand(_Close), "Cancel");
            GetHelpButton = new ButtonViewModel(new RelayCommand(() => systemCalls.StartProcess(_helpUrl)), "Get help");
            _subscription = attachmentsFromProvider.GetObservable()
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(_OnResult);
        }

        public string Heading { get; }
        public ButtonViewModel AttachButton { get; }
        public ButtonViewModel CancelButton { get; }
        public ButtonViewModel GetHelpButton { get; }

        public ImmutableArray<AttachmentFromProviderViewModel> Files
        {
            get => _files;
            private set => SetProperty(ref _files, value);
        }

        public bool DidFetchAnyFiles => Files.Any();

        public bool IsLoading
        {
            get => _isLoading;
            private set => SetProperty(ref _isLoading, value);
        }

        public string Message
        {
            get => _message;
            private set => SetProperty(ref _message, value);
        }

        public bool DisplayGetHelpButton
        {
            get => _displayGetHelpButton;
            private set => SetProperty(ref _displayGetHelpButton, value);
        }

        /// <summary>
        /// Attach applies the ticks, so it is enabled once a row differs from what is attached.
        /// </summary>
        public bool IsAttachButtonEnabled =>
            Files.Any(x => x.ProviderAttachmentIsChecked != _attachedDocumentIds.Contains(x.ProviderAttachmentDocumentId));

        private void _OnResult(AttachmentResult result)
        {
            IsLoading = false;
            if (result.FeatureState?.IsEnabled != true)
            {
                Files = ImmutableArray<AttachmentFromProviderViewModel>.Empty;
                Message = result.FeatureState?.DisabledMessage ?? "Attaching documents from the clinical system is not available.";
                DisplayGetHelpButton = true;
            }
            else if (result.Attachments == null)
            {
                Files = ImmutableArray<AttachmentFromProviderViewModel>.Empty;
                Message = "We couldn't get the patient's documents. Please try again.";
                DisplayGetHelpButton = true;
            }
            else
            {
                Files = result.Attachments.Value.ToImmutableArray(x =>
                    new AttachmentFromProviderViewModel(x, _attachedDocumentIds.Contains(x.DocumentId), _OnCheckedChanged));
                Message = Files.Any() ? null : "This patient has no documents to attach.";
                DisplayGetHelpButton = false;
            }
            OnPropertyChanged(nameof(DidFetchAnyFiles));
            _OnCheckedChanged();
        }

        private void _OnCheckedChanged()
        {
            AttachButton.Enabled = IsAttachButtonEnabled;
            OnPropertyChanged(nameof(IsAttachButtonEnabled));
        }

        private async Task _OnAttach()
        {
            _Close();
            await _onAttach(Files);
        }

        /// <summary>
        /// The dialog is created without its window, so it closes the dialog window showing it.
        /// </summary>
        private void _Close()
        {
            Application.Current?.Windows.OfType<CustomDialog>()
                .FirstOrDefault(x => (x.DataContext as CustomDialogViewModel)?.CurrentViewModel == this)
                ?.Close();
        }

        public void Dispose() => _subscription.Dispose();
    }
}
