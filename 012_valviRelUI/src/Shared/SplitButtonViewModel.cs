/*
 * Holds the entries of a split button and tracks which one is selected, exposing that entry's
 * execute command as Command for the primary button. Entries live in a Guid-keyed map that pairs
 * each item view model with the DropDownMenuItem built from it, and MenuItems lists those rows for
 * the dropdown. Every selection change goes through _UpdateSelectedItem, which unmarks the old
 * row, marks the new one, and raises change notice for Command. UpdateSelectedItem also runs the
 * entry's select command and, when ExecuteActionOnSelect is set, its execute command. Options are
 * read only once, in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;
using valviRel.UI.Annotations;

namespace valviRel.UI.Shared
{

    public class SplitButtonViewModel : ViewModelBase, ISplitButtonViewModel
    {
        /// <summary>
        /// Where an argument is left out, these factories pass an empty array or a no-op
        /// configurator, so options keep their defaults: IsEnabled true and ExecuteActionOnSelect
        /// false.
        /// </summary>
        public static ISplitButtonViewModel Create()
        {
            return new SplitButtonViewModel(ImmutableArray<ISplitButtonMenuItemViewModel>.Empty, Actions.Empty);
        }

        public static ISplitButtonViewModel Create(Action<SplitButtonViewModelOptions> configureOptions)
        {
            return new SplitButtonViewModel(ImmutableArray<ISplitButtonMenuItemViewModel>.Empty, configureOptions);
        }

        public static ISplitButtonViewModel Create(ImmutableArray<ISplitButtonMenuItemViewModel> menuItems)
        {
            return new SplitButtonViewModel(menuItems, Actions.Empty);
        }

        public static ISplitButtonViewModel Create(
            ImmutableArray<ISplitButtonMenuItemViewModel> menuItems,
            Action<SplitButtonViewModelOptions> configureOptions
        )
        {
            return new SplitButtonViewModel(menuItems, configureOptions);
        }

        /// <summary>
        /// True only with two or more rows; its change notice is raised whenever MenuItems is set.
        /// </summary>
        public bool HasMultipleItems => MenuItems.Length > 1;

        private readonly SplitButtonViewModelOptions _options = new SplitButtonViewModelOptions();
        /// <summary>
        /// Keyed by item Id; each value pairs the dropdown row with the item view model it was
        /// built from.
        /// </summary>
        private readonly Dictionary<Guid, (DropDownMenuItem, ISplitButtonMenuItemViewModel)> _menuItemMap;
        private ISplitButtonMenuItemViewModel _selectedItem;
        private bool _isEnabled;
        private bool _isDropdownOpen;
        private string _dropdownHeading;
        private ImmutableArray<DropDownMenuItem> _menuItems;

        protected SplitButtonViewModel(
            ImmutableArray<ISplitButtonMenuItemViewModel> menuItems,
            Action<SplitButtonViewModelOptions> configureOptions
        )
        {
            // Options are configured before they are read below; a null configurator leaves the
            // defaults in place.
            configureOptions?.Invoke(_options);

            IsEnabled = _options.IsEnabled;
            DropdownHeading = _options.DropdownHeading;
            ToggleDropdownCommand = new RelayCommand(() => IsDropdownOpen = !IsDropdownOpen);

            // ToDictionary throws on two items with the same Id, so every item passed in must have
            // a distinct Id.
            _menuItemMap = menuItems.ToDictionary(
                x => x.Id,
                x => (_MapSplitButtonMenuItemsToDropDown(x), x)
            );

            // The rows come from the map, so they are the same instances whose IsSelected flag
            // later selection changes toggle.
            MenuItems = _menuItemMap.Select(x => x.Value.Item1).ToImmutableArray();

            // The first item passed becomes selected without running any of its commands; an empty
            // array leaves both SelectedItem and Command null.
            var first = menuItems.FirstOrDefault();

            if (first != null)
            {
                _UpdateSelectedItemById(first.Id);
            }
        }

        /// <summary>
        /// Null is ignored. Otherwise the item is mapped and appended to MenuItems, which refreshes
        /// HasMultipleItems. It becomes selected only if nothing is selected yet, and its commands
        /// are not run.
        /// </summary>
        public void AddMenuItem(ISplitButtonMenuItemViewModel menuItem)
        {
            if (menuItem == null) return;

            var dropDownMenuItem = _MapSplitButtonMenuItemsToDropDown(menuItem);

            _menuItemMap[menuItem.Id] = (dropDownMenuItem, menuItem);

            MenuItems = MenuItems.Add(dropDownMenuItem);

            if (SelectedItem == null)
            {
                _UpdateSelectedItem(menuItem, dropDownMenuItem);
            }
        }

        /// <summary>
        /// The view calls this when a dropdown row is clicked; it runs the item's commands even
        /// when the item is already selected.
        /// </summary>
        public void UpdateSelectedItem(Guid id)
        {
            _UpdateSelectedItem(id, shouldTriggerActions: true);
        }

        /// <summary>
        /// Makes the same selection change but runs no command.
        /// </summary>
        public void UpdateSelectedItemNoActions(Guid id)
        {
            _UpdateSelectedItem(id, shouldTriggerActions: false);
        }

        public ImmutableArray<DropDownMenuItem> MenuItems
        {
            get => _menuItems;
            // HasMultipleItems is computed, so its change notice has to be raised by hand here.
            private set => this.SetPropertyWithAction(ref _menuItems, value, _ =>
            {
                OnPropertyChangedExplicit(nameof(HasMultipleItems));
            });
        }

        public ISplitButtonMenuItemViewModel SelectedItem
        {
            get => _selectedItem;
            private set => this.SetProperty(ref _selectedItem, value);
        }

        public bool IsDropdownOpen
        {
            get => _isDropdownOpen;
            set => this.SetProperty(ref _isDropdownOpen, value);
        }

        /// <summary>
        /// Null while nothing is selected. Because this is derived from _selectedItem, its change
        /// notice is raised in _UpdateSelectedItem.
        /// </summary>
        public System.Windows.Input.ICommand Command => _selectedItem?.OnExecuteAction;
        public System.Windows.Input.ICommand ToggleDropdownCommand { get; }

        public bool IsEnabled
        {
            get => _isEnabled;
            set => this.SetProperty(ref _isEnabled, value);
        }

        public string DropdownHeading
        {
            get => _dropdownHeading;
            set => this.SetProperty(ref _dropdownHeading, value);
        }

        private void _UpdateSelectedItemById(Guid id)
        {
            if (this._menuItemMap.TryGetValue(id, out var menuItemDetails))
            {
                _UpdateSelectedItem(menuItemDetails.Item2, menuItemDetails.Item1);
            }
        }

        /// <summary>
        /// Looks up the current item's Id to find its row and unmark it, so only the newly chosen
        /// row stays marked.
        /// </summary>
        private void _UpdateSelectedItem(ISplitButtonMenuItemViewModel itemToSelect, DropDownMenuItem dropdownMenuItemToSelect)
        {
            if (SelectedItem != null && this._menuItemMap.TryGetValue(SelectedItem.Id, out var currentMenuItemDetails))
            {
                currentMenuItemDetails.Item1.IsSelected = false;
            }

            dropdownMenuItemToSelect.IsSelected = true;
            SelectedItem = itemToSelect;
            OnPropertyChangedExplicit(nameof(Command));
        }

        /// <summary>
        /// Unknown ids are ignored. Reselecting the current item skips the state change but still
        /// runs actions when asked. For example, with ExecuteActionOnSelect true, clicking the
        /// already selected row runs its select command and then its execute command.
        /// </summary>
        private void _UpdateSelectedItem(Guid id, bool shouldTriggerActions)
        {
            if (!this._menuItemMap.TryGetValue(id, out var menuItemDetails)) return;

            if (id != this.SelectedItem?.Id)
            {
                _UpdateSelectedItem(menuItemDetails.Item2, menuItemDetails.Item1);
            }

            if (!shouldTriggerActions) return;

            // SelectedItem is not null here, because the id was found in the map and that item is
            // now selected.
            SelectedItem.OnSelectAction?.Execute(null);

            if (_options.ExecuteActionOnSelect)
            {
                SelectedItem.OnExecuteAction?.Execute(null);
            }
        }

        /// <summary>
        /// Values are copied once at mapping time, so later changes to the item's Text, TooltipText
        /// or OnSelectAction do not reach the row.
        /// </summary>
        private static DropDownMenuItem _MapSplitButtonMenuItemsToDropDown(ISplitButtonMenuItemViewModel x)
        {
            return new DropDownMenuItem
            {
                OnExecuteAction = x.OnExecuteAction,
                OnSelectAction = x.OnSelectAction,
                Description = x.Text,
                Id = x.Id,
                TooltipContent = x.TooltipText
            };
        }
    }

    /// <summary>
    /// Used for configuring the <see cref="SplitButtonViewModel"/>.
    /// </summary>
    public sealed class SplitButtonViewModelOptions
    {
        /// <summary>
        /// When true, choosing a row through UpdateSelectedItem also runs that row's execute
        /// command.
        /// </summary>
        public bool ExecuteActionOnSelect
        {
            get;
            set;
        }

        public bool IsEnabled
        {
            get;
            set;
        } = true;

        public string DropdownHeading
        {
            get;
            set;
        }
    }
}
