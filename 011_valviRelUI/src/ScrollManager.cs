/*
 * Holds a centre-scroll flag whose setter goes through _ResetProperty, so setting true again
 * notifies once more, then passes the flag to the callback.
 */
using System;
using Valvirel.Library.Extensions;

namespace valviRel.UI
{
    public class ScrollManager : ManagerViewModelBase
    {
        public ScrollManager() : this(Actions.Empty<bool>) { }

        public ScrollManager(Action<bool> onCenterScrollSet)
        {
            _onCenterScrollSet = onCenterScrollSet;
        }

        public bool IsCenterScroll
        {
            get { return _isCenterScroll; }
            set
            {
                _ResetProperty(ref _isCenterScroll, value);
                // Runs on every set, even when the value did not change.
                _onCenterScrollSet(_isCenterScroll);
            }
        }

        private readonly Action<bool> _onCenterScrollSet;
        private bool _isCenterScroll;
    }
}
