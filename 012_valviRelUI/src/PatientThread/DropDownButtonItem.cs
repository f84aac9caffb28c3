/*
 * Holds one entry of a drop-down button: a fixed title, foreground brush and command, plus a
 * background that switches between an active and an inactive brush. The background starts inactive
 * and changes only when OnChange re-evaluates the supplied predicate, with SetProperty raising the
 * change notification.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;

namespace valviRel.UI.PatientThread
{
    public class DropDownButtonItem : ViewModelBase
    {
        private readonly Brush _activeBackground;
        private readonly Brush _inActiveBackground;
        private readonly Func<bool> _fnCanExecute;
        private Brush _itemBackground;

        public DropDownButtonItem(string title, Brush foreground, Brush activeBackground, Brush inActiveBackground, Func<bool> fnCanExecute, ICommand command)
        {
            _activeBackground = activeBackground;
            _inActiveBackground = inActiveBackground;
            _fnCanExecute = fnCanExecute;

            Title = title;
            ItemForeground = foreground;
            _itemBackground = _inActiveBackground;
            Command = command;
        }
        
        public string Title { get; }
        public override string ToString()
        {
            return Title;
        }
        public Brush ItemForeground { get; }
        public Brush ItemBackground
        {
            get => _itemBackground;
            private set => SetProperty(ref _itemBackground, value);
        }
        public ICommand Command { get; }

        public void OnChange()
        {
            // The predicate runs on every call. Nothing refreshes the background by itself, so it
            // stays stale until OnChange is called after the predicate's inputs change.
            ItemBackground = _fnCanExecute() ? _activeBackground : _inActiveBackground;
        }
    }
}
