/*
 * Backs one numbered attachment link in a patient thread, with an open command and a menu of fixed
 * deletion reasons. Each reason's command calls the supplied delete function with that reason's
 * text, wrapped in _PerformWithSpinner, which disables the button and shows a spinner while the
 * delete runs. Only a delete that returns true marks the attachment deleted; a false result or an
 * exception re-enables the button and leaves the state unchanged.
 */
using System.Collections.Immutable;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using Valvirel.Library.Extensions;
using Color = System.Windows.Media.Color;

namespace valviRel.UI.PatientThread
{
    public class FloreyAttachmentViewModel : ViewModelBase
    {
        private bool _isButtonEnabled = true;
        private bool _isSpinnerActive = false;
        private bool _isDeleted;
        private string _deletionReason;
        private valviRel.UI.Shared.TaggingViewModel _deletionReasonSections;

        /// <summary>
        /// Deletion reasons in menu order; a new array is built on each access, and each string is
        /// also the reason passed to the delete function.
        /// </summary>
        private static ImmutableArray<string> All => new[]
        {
            "Sensitive information in attachment",
            "Patient request to delete",
            "Attachment no longer necessary",
            "Attachment sent in error",
            "Other"
        }.ToImmutableArray();
        
        public FloreyAttachmentViewModel(
            int number,
            bool isDeleted,
            string deletionReason,
            System.Func<Task> fnOpenAttachment,
            System.Func<string, Task<bool>> fnDelete,
            valviRel.UI.Shared.TaggingViewModel deletionReasonSections)
        {
            _isButtonEnabled = true;
            _isSpinnerActive = false;
            _isDeleted = isDeleted;
            _deletionReason = deletionReason;
            _deletionReasonSections = deletionReasonSections;
            
            LinkDisplay = $"Attachment {number}";
            OpenAttachment = new AsyncRelayCommand(fnOpenAttachment);
            // Every reason's command goes through _PerformWithSpinner, so all reasons share one
            // button and spinner state.
            Reasons = DeleteReason.CreateAll(reason => _PerformWithSpinner(() => fnDelete(reason)));
        }
        
        public string LinkDisplay { get; }
        public ICommand OpenAttachment { get; }

        public bool IsDeleted
        {
            get => _isDeleted;
            // IsAttachmentPresent is the inverse of this flag and has no setter, so its change is
            // raised here as well.
            private set => SetPropertyWithAction(ref _isDeleted, value, _ =>
            {
                OnPropertyChangedExplicit(nameof(IsAttachmentPresent));
            });
        }

        public Brush BorderBackground => IsDeleted
            ? BrushesHelper.GreyScale.Cloud
            : Brushes.Transparent;

        public bool IsButtonEnabled
        {
            get => _isButtonEnabled;
            // ButtonOpacity is computed from this flag, so its change is raised here too.
            set => SetPropertyWithAction(ref _isButtonEnabled, value, _ =>
            {
                OnPropertyChangedExplicit(nameof(ButtonOpacity));
            });
        }

        /// <summary>
        /// Fully opaque when enabled, faded to 0.1 while a delete runs or after one succeeds.
        /// </summary>
        public double ButtonOpacity => IsButtonEnabled ? 1 : 0.1;

        public bool IsSpinnerActive
        {
            get => _isSpinnerActive;
            set => SetProperty(ref _isSpinnerActive, value);
        }

        public bool IsAttachmentPresent => !IsDeleted;

        public string DeletionReason
        {
            get => _deletionReason;
            private set => SetProperty(ref _deletionReason, value);
        }

        public valviRel.UI.Shared.TaggingViewModel DeletionReasonSections
        {
            get => _deletionReasonSections;
            private set => SetProperty(ref _deletionReasonSections, value);
        }

        public ImmutableArray<DeleteReason> Reasons { get; }
        /// <summary>
        /// Recomputed on every get, giving new menu items each time that reuse the same
        /// DeleteReason commands.
        /// </summary>
        public ImmutableArray<valviRel.UI.Shared.DropDownMenuItem> ReasonMenuItems =>
            Reasons.ToImmutableArray(x => _CreateMenuItem(x.Description, x.Command));

        private static valviRel.UI.Shared.DropDownMenuItem _CreateMenuItem(string reason, ICommand fnDelete) => new valviRel.UI.Shared.DropDownMenuItem
        {
            Description = reason,
            OnSelectAction = fnDelete
        };

        /// <summary>
        /// The spinner is hidden in the finally block whether the delete succeeds, returns false or
        /// throws. On failure the button is re-enabled so another reason can be chosen; on success
        /// it stays disabled, the attachment is marked deleted and the reason shows placeholder
        /// text.
        /// </summary>
        private async Task _PerformWithSpinner(System.Func<Task<bool>> fnDelete)
        {
            IsButtonEnabled = false;
            IsSpinnerActive = true;

            try
            {
                if (!await fnDelete())
                {
                    IsButtonEnabled = true;
                    return;
                }
            }
            catch
            {
                // An exception from the delete is swallowed and treated like a false result.
                IsButtonEnabled = true;
                return;
            }
            finally
            {
                IsSpinnerActive = false;
            }

            // Reached only when the delete returned true.
            IsDeleted = true;
            DeletionReason = "Deleting...";
        }

        public class DeleteReason
        {
            /// <summary>
            /// Builds one reason per entry in All, each command capturing its own string; the
            /// private constructor makes this the only way to create them.
            /// </summary>
            public static ImmutableArray<DeleteReason> CreateAll(System.Func<string, Task> fnDelete)
            {
                return All.ToImmutableArray(r => new DeleteReason(r, new AsyncRelayCommand(() => fnDelete(r))));
            }
            
            private DeleteReason(string description, ICommand command)
            {
                Description = description;
                Command = command;
            }

            public string Description { get; }
            public ICommand Command { get; }

            public override string ToString() => Description;
        }
    }
}
