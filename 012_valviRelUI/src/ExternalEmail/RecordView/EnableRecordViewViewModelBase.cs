/*
 * Base dialog view model that turns Record View on through IRecordViewService and reports progress
 * to the view. EnableCommand runs _EnableRecordView, which shows the spinner, awaits the service
 * call with the source given at construction, and hides the spinner again. HasEnabled becomes true
 * on success, and a failure is logged as a warning. Subclasses override _EnableRecordView to act
 * after the base call finishes.
 */
using System.Threading.Tasks;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Interfaces;
using valviRel.UI.Shared.Dialogs;
using Serilog;

namespace valviRel.UI.ExternalEmail.RecordView
{
    public abstract class EnableRecordViewViewModelBase : BaseDialogViewModel
    {
        private readonly IRecordViewService _recordViewService;
        /// <summary>
        /// Passed to the service and written to the failure log, so the two show which integration
        /// asked for Record View.
        /// </summary>
        private readonly RecordViewEnableSource _enableSource;
        private bool _isEnablingSpinnerVisible;
        private bool _hasEnabled;
        
        protected EnableRecordViewViewModelBase(IRecordViewService recordViewService, RecordViewEnableSource enableSource)
        {
            _recordViewService = recordViewService;
            _isEnablingSpinnerVisible = false;
            _hasEnabled = false;
            _enableSource = enableSource;
            
            EnableCommand = new AsyncRelayCommand(_EnableRecordView);
        }
        
        public bool IsEnablingSpinnerVisible
        {
            get => _isEnablingSpinnerVisible;
            set => SetProperty(ref _isEnablingSpinnerVisible, value);
        }
        
        public bool HasEnabled
        {
            get => _hasEnabled;
            // Only _EnableRecordView sets this, and only to true, so once it has succeeded it
            // stays true for the life of the instance.
            private set => SetProperty(ref _hasEnabled, value);
        }
        
        public AsyncRelayCommand EnableCommand { get; }

        protected virtual async Task<Result> _EnableRecordView()
        {
            IsEnablingSpinnerVisible = true;
            var result = await _recordViewService.EnableRecordView(_enableSource);
            if (result.Success)
            {
                // On failure this is left as it was, so an earlier success is kept.
                HasEnabled = true;
            }
            else
            {
                Log.Warning("Failed to enable Record View from {_enableSource} integration: {error}", _enableSource, result.Error);
            }
            IsEnablingSpinnerVisible = false;
            // The result is returned so an override can see the outcome, even though the command
            // itself ignores it.
            return result;
        }
    }
}
