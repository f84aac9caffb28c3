/*
 * Holds a focus flag whose setter goes through _ResetProperty, so setting true again notifies once
 * more, then passes the stored value to the callback.
 */
using System;
using Valvirel.Library.Extensions;

namespace valviRel.UI
{
    public class FocusManager : ManagerViewModelBase
    {
        public FocusManager() : this(Actions.Empty<bool>) { }

        public FocusManager(Action<bool> onFocusSet)
        {
            _onFocusSet = onFocusSet;
        }

        public bool IsFocused
        {
            get { return _isFocused; }
            set
            {
                _ResetProperty(ref _isFocused, value);
                _onFocusSet(_isFocused);
            }
        }

        private readonly Action<bool> _onFocusSet;
        private bool _isFocused;
    }
}
