/*
 * Builds the rows of a link picker, using factories for section titles, placeholders and
 * selectable link items. Each row wraps its text and URL in a PatientInformationLink and derives a
 * one-character heading from its text. It also offers a preview command that hands the row's URL
 * to a caller-supplied action.
 */
using valviRel.UI.Shared;
using System.Windows.Input;
using valviRel.ServiceLayer.Entities;
using System;

namespace valviRel.UI.MessagePatient.Compose
{
    public class MessageLinkComposeItemViewModel : ItemWithIsEnabled, IMessageLinkComposeItemViewModel
    {
        /// <summary>
        /// Titles and placeholders get an empty URL and no preview action, and are created
        /// unselected and disabled; only CreateLinkItem makes enabled rows.
        /// </summary>
        public static MessageLinkComposeItemViewModel CreateSectionTitle(string text)
        {
            return new MessageLinkComposeItemViewModel(text, ItemType.SectionTitle, string.Empty, null, false, false);
        }

        public static MessageLinkComposeItemViewModel CreateLinkItem(string text, string itemUrl, Action<string> previewIconCommand, bool isSelected)
        {
            return new MessageLinkComposeItemViewModel(text, ItemType.Item, itemUrl, previewIconCommand, isSelected, true);
        }

        public static MessageLinkComposeItemViewModel CreatePlaceholder(string text)
        {
            return new MessageLinkComposeItemViewModel(text, ItemType.Placeholder, string.Empty, null, false, false);
        }

        protected enum ItemType
        {
            SectionTitle,
            Item,
            Placeholder
        }

        private readonly ItemType _itemType;
        protected MessageLinkComposeItemViewModel(string text, ItemType itemType, string itemUrl, Action<string> previewCommand, bool isSelected, bool isEnabled)
        {
            Entity = new PatientInformationLink(text, itemUrl);
            ItemUrl = itemUrl;
            _itemType = itemType;
            // The command is built for every row; with a null action, as titles and placeholders
            // pass, executing it does nothing, and the URL it passes is the one captured here.
            PreviewCommand = new RelayCommand(() =>
            {
                previewCommand?.Invoke(itemUrl);
            });
            IsSelected = isSelected;
            // The heading is the first character when it is a letter, kept in its case, otherwise
            // "#". For example "apple" gives "a", "3D scan" gives "#", and an empty string falls
            // back to a space and so also gives "#". Text must be non-null because ToCharArray is
            // called on it.
            var charText = text.ToCharArray().Length > 0 ? text.ToCharArray()[0] : ' ';
            SectionHeading = char.IsLetter(charText) ? charText.ToString() : "#";
            IsEnabled = isEnabled;
        }

        public bool IsItem => _itemType == ItemType.Item;
        public bool IsSectionTitle => _itemType == ItemType.SectionTitle;
        public bool IsPlaceholder => _itemType == ItemType.Placeholder;

        public ICommand PreviewCommand { get; }

        public string ItemUrl { get; }
        public PatientInformationLink Entity { get; }
        public bool IsSelected { get; set; }

        public override bool IsEnabled { get; }

        public string SectionHeading { get; private set; }
    }
}
