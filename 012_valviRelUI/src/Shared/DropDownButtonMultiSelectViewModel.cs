/*
 * View model for a drop-down button listing one checkbox per value given, an optional Select all
 * checkbox and a submit button. Select all pushes its state to every checkbox. Each checkbox
 * change reconciles Select all through SetIsCheckedWithoutAction, so the two callbacks do not
 * re-trigger each other. The button starts disabled until SetIsEnabled or IsEnabled turns it on.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Threading.Tasks;
using Valvirel.Library.Extensions;

namespace valviRel.UI.Shared
{
    public class DropDownButtonMultiSelectViewModel : ViewModelBase, IDropDownButtonMultiSelectViewModel
    {
        /// <summary>
        /// Stays null when Select all is not requested, and _OnSelect then does nothing.
        /// </summary>
        private readonly CheckboxDropDownMultiSelectMenuItem _selectAll;
        private readonly ButtonDropDownMultiSelectMenuItem _submitButton;
        private bool _isEnabled;

        public DropDownButtonMultiSelectViewModel(
            ImmutableArray<(string text, bool isChecked)> checkBoxValues,
            bool includeSelectAll,
            string title,
            string submitText,
            Func<Task> onSubmitAction,
            string buttonImageUrl)
        {
            // Every checkbox reports its changes to _OnSelect so Select all can be kept in sync.
            this.MenuItems = checkBoxValues.ToImmutableArray<(string text, bool isChecked), CheckboxDropDownMultiSelectMenuItem>(x =>
                CheckboxDropDownMultiSelectMenuItem.Create(x.text, x.isChecked, _OnSelect));
            this.Title = title;
            this.ButtonImageUrl = buttonImageUrl;
            if (includeSelectAll)
            {
                // Starts checked only when every value is checked. With no values, All returns
                // true, so it starts checked.
                this._selectAll = CheckboxDropDownMultiSelectMenuItem.Create("Select all", checkBoxValues.All<(string text, bool isChecked)>(x => x.isChecked), _OnSelectAll);
            }

            this._submitButton = ButtonDropDownMultiSelectMenuItem.Create(submitText, onSubmitAction);
            this._isEnabled = false;
        }

        public bool IsEnabled
        {
            get => this._isEnabled;
            set => this.SetProperty<bool>(ref this._isEnabled, value, nameof(IsEnabled));
        }

        public string Title { get; }

        public ImmutableArray<CheckboxDropDownMultiSelectMenuItem> MenuItems { get; }

        /// <summary>
        /// Built anew on each read, in the order Select all, the checkboxes, then submit. The
        /// null-filter drops Select all when it was not created.
        /// </summary>
        public ImmutableArray<IDropDownMultiSelectMenuItem> AllMenuItems =>
            (new CheckboxDropDownMultiSelectMenuItem[] { this._selectAll }
                .Concat<CheckboxDropDownMultiSelectMenuItem>(this.MenuItems)
                .Cast<IDropDownMultiSelectMenuItem>()
                .Concat<IDropDownMultiSelectMenuItem>(new ButtonDropDownMultiSelectMenuItem[]
                {
                    this._submitButton
                }))
            .FilterNotNullImmutableArray<IDropDownMultiSelectMenuItem>();

        public string ButtonImageUrl { get; }

        public bool IsButtonImageVisible => ButtonImageUrl != null;

        /// <summary>
        /// Returns null when no checkbox has the text. SingleOrDefault throws when two checkboxes
        /// share it.
        /// </summary>
        public bool? GetMenuItemCheckedByText(string text) => this.MenuItems.SingleOrDefault(x => x.Text == text)?.IsChecked;

        public void SetIsEnabled(bool isEnabled) => this.IsEnabled = isEnabled;

        /// <summary>
        /// Each checkbox is set through its setter, so each one also runs _OnSelect.
        /// </summary>
        private void _OnSelectAll(bool isChecked)
        {
            foreach (var menuItem in MenuItems)
                menuItem.IsChecked = isChecked;
        }

        /// <summary>
        /// Unchecking any checkbox clears a checked Select all. Checking one clears nothing but
        /// marks Select all once all are checked: with three checkboxes and two checked, checking
        /// the third sets Select all.
        /// </summary>
        private void _OnSelect(bool isChecked)
        {
            if (this._selectAll == null)
                return;
            if (this._selectAll.IsChecked && !isChecked)
                this._selectAll.SetIsCheckedWithoutAction(false);
            else if(!this._selectAll.IsChecked && MenuItems.All(x => x.IsChecked))
                this._selectAll.SetIsCheckedWithoutAction(true);
        }
    }
}
