using System;
using System.Reactive.Linq;
using System.Windows.Media;
using Valvirel.Library.Extensions;

// ReSharper disable once CheckNamespace
namespace valviRel.UI.Shared
{
    /// <summary>
    /// One organisation row in a switch list: shows unread count and a Select button that spins
    /// while the organisation loads.
    /// </summary>
    public class SelectableOrganisation : ViewModelBase, IDisposable
    {
        private readonly Action<int?> _onComplete;
        private IDisposable _disposable;
        private string _loadStatus;
        private bool _isCurrentOrg;
        private int _unreadCount;

        public SelectableOrganisation(
            string name,
            string nationalCode,
            int id,
            bool isCurrentOrg,
            Func<IObservable<OrganisationLoadStatus>> fnGetLoadStatus,
            Action<int?> onComplete,
            int unreads,
            Action<int> onClickAnalytic,
            string address = null,
            bool alwaysVisible = false,
            Action onSelect = null)
        {
            _onComplete = onComplete;
            _isCurrentOrg = isCurrentOrg;
            Name = name;
            NationalCode = nationalCode;
            Id = id;
            Address = address;
            _unreadCount = unreads;
            var select = "Select";
            var selectCommand = new RelayCommand(() =>
                _SelectWithProgressCallback(onClickAnalytic, fnGetLoadStatus, onComplete, onSelect, id, select));
            // Button shows unless this is already the current organisation, with alwaysVisible
            // overriding; it is enabled only for other organisations.
            SelectButton = new ButtonSpinnerViewModel(selectCommand, alwaysVisible || !isCurrentOrg, select, "", !isCurrentOrg);
        }

        public string Name { get; }
        public string NationalCode { get; }
        public int Id { get; }
        public string Address { get; }
        public bool ShowUnreadCount => _unreadCount > 0;

        /// <summary>
        /// ShowUnreadCount is derived, so it is raised alongside any unread change.
        /// </summary>
        public int UnreadCount { get => _unreadCount; set => this.SetPropertyWithAction(ref _unreadCount, value, _ => OnPropertyChanged(nameof(ShowUnreadCount))); }
        public ButtonSpinnerViewModel SelectButton { get; }

        public string LoadStatus { 
            get => _loadStatus;
            set => this.SetProperty(ref _loadStatus, value, nameof(LoadStatus));
        }
        public void UpdateIsCurrent(bool isCurrentOrg)
        {
            _isCurrentOrg = isCurrentOrg;
            // While a load is in progress the button stays disabled; the completion handler
            // applies the current state afterwards.
            if (!SelectButton.IsSpinnerActive)
            {
                _SetVisibleAndEnabled();
            }
        }

        public void Dispose()
        {
            _disposable?.Dispose();
            // onComplete is called with null on dispose, as distinct from a finished load, which
            // passes the id.
            _onComplete(null);
        }

        /// <summary>
        /// Analytics receive the unread count as it was at the moment of clicking.
        /// </summary>
        private void _SelectWithProgressCallback(Action<int> onClick, Func<IObservable<OrganisationLoadStatus>> fnGetLoadStatus, Action<int?> onComplete, Action onSelect, int id, string select)
        {
            onClick(_unreadCount);
            var button = SelectButton;
            button.Text = "Loading";
            button.IsSpinnerActive = true;
            button.Enabled = false;
            onSelect?.Invoke();
            // A repeated select drops the earlier load subscription so only the newest one updates
            // status or completes.
            _disposable?.Dispose();
            // TakeUntil with a predicate also emits the loaded status, then completes; if the
            // source completes first, the completion handler still runs.
            _disposable = fnGetLoadStatus().TakeUntil(x => x.IsLoaded).Subscribe(
                status =>
                {
                    LoadStatus = status.ProgressStatus;
                },
                () =>
                {
                    button.Text = select;
                    button.IsSpinnerActive = false;
                    _SetVisibleAndEnabled();
                    LoadStatus = null;
                    onComplete(id);
                });
        }

        private void _SetVisibleAndEnabled()
        {
            SelectButton.Visible = !_isCurrentOrg;
            SelectButton.Enabled = !_isCurrentOrg;
        }

        public ImageSource Image
        {
            get
            {
                const string imagePath = "Line.HealthProfessional";
                // Current organisation gets the darker icon tint; the getter builds a new image on
                // each read.
                return SvgIconsHelper.GetIcon(imagePath, _isCurrentOrg ? BrushesHelper.GreyScale.Night : BrushesHelper.GreyScale.Metal);
            }
        }
    }
}
