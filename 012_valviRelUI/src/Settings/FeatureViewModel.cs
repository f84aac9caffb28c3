/*
 * Wraps one feature switch for the settings list. A user edit to IsChecked goes through
 * SetPropertyWithAction with the change callback. Refresh applies server state to visibility,
 * editability and the checked flag.
 */
using valviRel.Shared.Constants;
using Valvirel.Library.Extensions;
using System;

namespace valviRel.UI.Settings
{
    public class FeatureViewModel : ViewModelBase
    {
        private readonly Action<bool> _onChange;

        public FeatureViewModel(FeatureName featureName, Action<bool> onChange) { FeatureName = featureName; _onChange = onChange; }
        
        public FeatureName FeatureName { get; }

        /// <summary>
        /// Two features get fixed labels; all others fall back to the enum's description.
        /// </summary>
        public string Name => FeatureName switch
        {
            FeatureName.FloreyBeta => "Florey Beta Testing",
            FeatureName.FloreyAlpha => "Florey Alpha Testing",
            _ => FeatureName.GetDescription()
        };

        public bool IsVisible { get; private set; }  = false;
         
        public bool IsEditable { get; private set; } = false;

        private bool _isChecked = false;
        public bool IsChecked
        {
            get => _isChecked;
            set => SetPropertyWithAction(ref _isChecked, value, _onChange);
        }

        public void Refresh(bool isVisible, bool isEditable, bool isChecked)
        {
            IsVisible     = isVisible; OnPropertyChangedExplicit(nameof(IsVisible));
            IsEditable    = isEditable; OnPropertyChangedExplicit(nameof(IsEditable));
            // Writes the field directly instead of using the IsChecked setter, so a server
            // snapshot does not go back through _onChange; the notification still redraws the
            // checkbox.
            _isChecked    = isChecked;  OnPropertyChanged(nameof(IsChecked));
        }
    }
}
