/*
 * Drop-down menu entry that behaves as a checkbox and reports each change made through IsChecked,
 * or through its toggle command, to an optional callback. A separate method changes the state
 * without running that callback.
 */
using System;
using System.Windows.Input;

namespace valviRel.UI.Shared
{
    public class CheckboxDropDownMultiSelectMenuItem : ViewModelBase, IDropDownMultiSelectMenuItem
    {
        private bool _isChecked;
        private readonly Action<bool> _onCheckChanged;

        public static CheckboxDropDownMultiSelectMenuItem Create(string text, bool isChecked, Action<bool> onCheckChanged = null) => new CheckboxDropDownMultiSelectMenuItem(text, isChecked, onCheckChanged);

        private CheckboxDropDownMultiSelectMenuItem(string text, bool isChecked, Action<bool> onCheckChanged
    )
        {
            this.Text = text;
            this._isChecked = isChecked;
            // A null callback is replaced with a no-op, so the setter can always invoke it.
            this._onCheckChanged = onCheckChanged ?? (_ => { });
        }

        public string Text { get; }

        public bool IsCheckbox => true;

        public bool IsButton => false;

        public bool IsChecked
        {
            get => this._isChecked;
            set => this.SetPropertyWithAction<bool>(ref this._isChecked, value, this._onCheckChanged,
                nameof(IsChecked), false);
        }

        /// <summary>
        /// Updates the state and notifies bindings without running the callback. This lets another
        /// item be kept in sync without starting a new round of callbacks.
        /// </summary>
        public void SetIsCheckedWithoutAction(bool isChecked)
        {
            _isChecked = isChecked;
            OnPropertyChanged(nameof(IsChecked));
        }

        /// <summary>
        /// A new command is built on each read. Toggling goes through the setter, so the callback
        /// runs.
        /// </summary>
        public ICommand Command => new RelayCommand(() => this.IsChecked = !this.IsChecked);
    }
}
