using System.Collections.Immutable;
using Valvirel.Library.Extensions;

namespace valviRel.UI.MessagePatient.Compose
{
    /// <summary>
    /// Items in one group of the contact dropdown. Only the last item has a rounded bottom edge,
    /// and only when this is the sole section.
    /// </summary>
    public class ContactSelectorSection : ViewModelBase
    {
        private ImmutableArray<ContactSelectorItem> _items;
        private bool _displayFixedItem;

        public string Title { get; }

        private bool _displayLoadingFixedItem;
        private readonly bool _multipleSections;

        public ContactSelectorSection(string title, ImmutableArray<ContactSelectorItem> items, bool multipleSections)
        {
            Title = title;
            Items = items;
            _multipleSections = multipleSections;
        }

        public bool DisplayFixedItem
        {
            get => _displayFixedItem;
            set => SetProperty(ref _displayFixedItem, value);
        }

        public bool DisplayLoadingFixedItem
        {
            get => _displayLoadingFixedItem;
            set => SetProperty(ref _displayLoadingFixedItem, value);
        }

        public ImmutableArray<ContactSelectorItem> Items
        {
            get => _items;
            private set
            {
                SetProperty(ref _items, value);
            }
        }

        /// <summary>
        /// Clears the rounded bottom on every existing item before appending, so at most one item,
        /// the newest, carries it.
        /// </summary>
        public void AddItem(ContactSelectorItem item)
        {
            Items.ForEach(x => x.HasRoundedBottom = false);
            item.HasRoundedBottom = !_multipleSections;

            Items = Items.Add(item);
        }
    }
}
