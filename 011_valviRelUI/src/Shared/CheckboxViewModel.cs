/*
 * View model for a bindable checkbox that runs a caller-supplied action through the base class's
 * SetPropertyWithAction each time Checked is assigned.
 */
using System;

namespace valviRel.UI.Shared
{
    public class CheckboxViewModel : ViewModelBase
    {
        bool _checked;
        private readonly Action<bool> _onCheck;
        private bool _enabled;
        private bool _isVisible;

        public CheckboxViewModel(bool isChecked, string label, Action<bool> onCheck, bool enabled = true, bool isVisible = true)
        {
            _checked = isChecked;
            _onCheck = onCheck;
            _enabled = enabled;
            _isVisible = isVisible;
            
            Label = label;
            
            // Toggles through the Checked setter and not the field, so a toggle from the keyboard
            // goes through the same path as a click and the _onCheck action is handed over.
            EnterCommand = new RelayCommand(() => Checked = !_checked);
        }

        public string Label { get; }

        public bool Enabled
        {
            get => _enabled;
            set => SetProperty(ref _enabled, value);
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => SetProperty(ref _isVisible, value);
        }

        public bool Checked
        {
            get => _checked;
            // Passes _onCheck to the base helper together with the new value.
            set => SetPropertyWithAction(ref _checked, value, _onCheck);
        }

        public RelayCommand EnterCommand { get; }
    }
}
