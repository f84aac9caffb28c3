/*
 * Represents one row of a message-template picker: a section title, header, placeholder or
 * selectable template item. Factory methods fix the row kind, whether it is enabled, and the
 * template source. The source then drives the icon and icon background, which are recomputed from
 * the stored fields on every read. Item rows carry a select command built from the caller's action
 * and a preview command that passes the row's ItemId to the caller's preview action.
 */
using System;
using System.Windows.Input;
using System.Windows.Media;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;
using Serilog;

namespace valviRel.UI.MessagePatient.Compose
{
    public class MessageTemplateComposeItemViewModel : DescribedItem, IMessageTemplateComposeItemViewModel
    {
        /// <summary>
        /// Decides which Is* flag is true; exactly one holds per instance because the kind is fixed
        /// in the constructor.
        /// </summary>
        protected enum ItemType
        {
            SectionTitle,
            Header,
            Item,
            PlaceHolder
        }

        /// <summary>
        /// Section titles, headers and placeholders pass no source, so they take the default
        /// ValviRel source. If their icon or background is read, they get the yellow template look.
        /// </summary>
        public static MessageTemplateComposeItemViewModel CreateSectionTitle(string text)
        {
            return new MessageTemplateComposeItemViewModel(text, false, null, ItemType.SectionTitle);
        }
        public static MessageTemplateComposeItemViewModel CreateHeader(string text)
        {
            return new MessageTemplateComposeItemViewModel(text, false, null, ItemType.Header);
        }

        /// <summary>
        /// Single templates keep the default ValviRel source, so they share the yellow template
        /// icon and background with User and Organisation templates.
        /// </summary>
        public static MessageTemplateComposeItemViewModel CreateSingleMessageTemplate(string text, string itemId, Action fnSelect, Action<string> previewIconCommand)
        {
            return new MessageTemplateComposeItemViewModel(text, true, new RelayCommand(fnSelect), ItemType.Item, false, itemId, previewIconCommand);
        }

        public static MessageTemplateComposeItemViewModel CreateMultiMessageTemplate(string text, string itemId, Action fnSelect, Action<string> previewIconCommand)
        {
            return new MessageTemplateComposeItemViewModel(text, true, new RelayCommand(fnSelect), ItemType.Item, false, itemId, previewIconCommand, MessageTemplate.MessageTemplateSource.Pathway);
        }

        /// <summary>
        /// appearsDisabled leaves the row enabled and changes only the icon: with it true the
        /// background stays purple while the icon becomes the grey locked one.
        /// </summary>
        public static MessageTemplateComposeItemViewModel CreateFloreyMessageTemplate(string text, string itemId, Action fnSelect, Action<string> previewIconCommand, bool appearsDisabled)
        {
            return new MessageTemplateComposeItemViewModel(text, true, new RelayCommand(fnSelect), ItemType.Item, appearsDisabled, itemId, previewIconCommand, MessageTemplate.MessageTemplateSource.Florey);
        }

        /// <summary>
        /// Passes enabled as false, so both the background (grey Cloud) and the icon (locked) take
        /// the disabled look, although the select command is still built.
        /// </summary>
        public static MessageTemplateComposeItemViewModel CreateDisabledFloreyMessageTemplate(string text, string itemId, Action fnSelect, Action<string> previewIconCommand)
        {
            return new MessageTemplateComposeItemViewModel(text, false, new RelayCommand(fnSelect), ItemType.Item, false, itemId, previewIconCommand, MessageTemplate.MessageTemplateSource.Florey);
        }

        public static MessageTemplateComposeItemViewModel CreatePlaceholder(string text)
        {
            return new MessageTemplateComposeItemViewModel(text, false, null, ItemType.PlaceHolder);
        }

        private readonly MessageTemplate.MessageTemplateSource _templateSource;
        private readonly ItemType _itemType;
        /// <summary>
        /// The source defaults to ValviRel unless the caller passes one; only the Pathway and
        /// Florey factories do.
        /// </summary>
        protected MessageTemplateComposeItemViewModel(string text, bool enabled, ICommand command, ItemType itemType, bool appearsDisabled = false, string itemId = null, Action<string> previewCommand = null, MessageTemplate.MessageTemplateSource source = MessageTemplate.MessageTemplateSource.ValviRel)
        {
            Description = text;
            IsEnabled = enabled;
            AppearsDisabled = appearsDisabled;
            Command = command;
            ItemId = itemId;
            _itemType = itemType;
            _templateSource = source;
            // Always created, even for rows with no preview action, in which case executing it
            // does nothing; ItemId is captured here, so it is null for non-item rows.
            PreviewIconCommand = new RelayCommand(() => previewCommand?.Invoke(itemId));
        }

        public string ItemId { get; }
        public ICommand Command { get; }

        /// <summary>
        /// Overrides the base flag with a get-only value set once in the constructor; both the icon
        /// and the background helpers read it.
        /// </summary>
        public override bool IsEnabled { get; }

        public override string Description { get; }
        
        public bool AppearsDisabled { get; }
        public bool IsItem => _itemType == ItemType.Item;
        public bool IsHeading => _itemType == ItemType.Header;
        public bool IsSectionTitle => _itemType == ItemType.SectionTitle;
        public bool IsPlaceholder => _itemType  == ItemType.PlaceHolder;

        /// <summary>
        /// Expression-bodied, so each read calls the helper again; every field it depends on is
        /// fixed at construction.
        /// </summary>
        public ImageSource TemplateTypeIcon => _GetIcon();
        public SolidColorBrush TemplateIconBackground => _GetIconBackground();
        public static ImageSource PreviewIcon => SvgIconsHelper.GetIcon("Line.Open-window", BrushesHelper.GreyScale.Metal);

        public ICommand PreviewIconCommand { get; }
        /// <summary>
        /// The background depends on the source and IsEnabled only, not on AppearsDisabled. Any
        /// source value not listed throws ArgumentOutOfRangeException when the property is read.
        /// </summary>
        private SolidColorBrush _GetIconBackground()
        {
            switch (_templateSource)
            {
                case MessageTemplate.MessageTemplateSource.ValviRel:
                case MessageTemplate.MessageTemplateSource.User:
                case MessageTemplate.MessageTemplateSource.Organisation:
                    return BrushesHelper.Yellow.Intensity5;
                case MessageTemplate.MessageTemplateSource.Pathway:
                    return BrushesHelper.Green.Intensity5;
                case MessageTemplate.MessageTemplateSource.Florey:
                case MessageTemplate.MessageTemplateSource.FloreyTeam:
                    return IsEnabled ? BrushesHelper.Purple.Intensity5 : BrushesHelper.GreyScale.Cloud;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private ImageSource _GetIcon()
        {
            switch (_templateSource)
            {
                case MessageTemplate.MessageTemplateSource.ValviRel:
                case MessageTemplate.MessageTemplateSource.User:
                case MessageTemplate.MessageTemplateSource.Organisation:
                    return ComposeConstants.Icons.Template(BrushesHelper.Yellow.Intensity100);
                case MessageTemplate.MessageTemplateSource.Pathway:
                    return ComposeConstants.Icons.Pathway(BrushesHelper.Green.Intensity100);
                case MessageTemplate.MessageTemplateSource.Florey:
                case MessageTemplate.MessageTemplateSource.FloreyTeam:
                    // Example: a Florey row that is enabled with appearsDisabled false shows the
                    // purple Florey icon; if enabled is false or appearsDisabled is true, the grey
                    // locked icon is shown instead.
                    return IsEnabled && !AppearsDisabled ? ComposeConstants.Icons.Florey(BrushesHelper.Purple.Intensity100) : ComposeConstants.Icons.Locked(BrushesHelper.GreyScale.Stone);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
