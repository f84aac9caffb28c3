/*
 * A display model for a user or user group offered as a tag. The factories choose the brushes,
 * label, tooltip and icons for each use and all pass through one constructor. That constructor
 * adds label suffixes, resolves icon visibility and builds search terms lazily from the name and
 * email. Placeholder items are disabled, and CopyAsDefault rebuilds an item with the default
 * suffix.
 */
using System;
using System.Collections.Immutable;
using System.Windows.Media;
using Valvirel.Library.Extensions;
using valviRel.ServiceLayer.Entities;

namespace valviRel.UI.Shared
{
    public class TagItem : ItemWithIsEnabled
    {
        protected const string _userGroupIconResource = "../Resources/multiple-users-silhouette.png";

        private const IconKind _userIcon = IconKind.Person;
        private const IconKind _userGroupIcon = IconKind.People;

        /// <summary>
        /// Built on the first GetSearchTerms call and cached afterwards.
        /// </summary>
        private readonly Lazy<ImmutableArray<string>> _searchTerms;

        /// <summary>
        /// Reply-tag users have transparent brushes and an email tooltip, and are given an image
        /// resource, so IconVisible is true.
        /// </summary>
        public static TagItem FromUserForReplyTags(PatientThreadUser user)
        {
            return new TagItem(
                TagIdentity.User(user),
                Brushes.Transparent,
                Brushes.Transparent,
                user.Name,
                user.Email,
                null,
                _userGroupIconResource,
                _userIcon,
                default(UserStatusType));
        }

        /// <summary>
        /// The group overload passes no image, so IconVisible is false and EllipseVisible is true.
        /// </summary>
        public static TagItem FromUserForReplyTags(PatientThreadUserGroup userGroup)
        {
            return new TagItem(
                TagIdentity.UserGroup(userGroup),
                Brushes.Transparent,
                Brushes.Transparent,
                userGroup.Name,
                null,
                null,
                null,
                _userGroupIcon,
                default(UserStatusType));
        }

        /// <summary>
        /// With a duplicate name, the email is appended in parentheses so that same-named users can
        /// be told apart.
        /// </summary>
        public static TagItem FromUserFull(PatientThreadUser user, bool hasDuplicateName, Brush borderBrush, Brush dotBrush, string locationContext, UserStatusType userStatusType)
        {
            return new TagItem(
                TagIdentity.User(user),
                borderBrush,
                dotBrush,
                hasDuplicateName ? user.Name + " (" + user.Email + ")" : user.Name,
                user.Email,
                locationContext,
                null,
                _userIcon,
                userStatusType);
        }

        /// <summary>
        /// Groups use fixed stone brushes and mark a duplicate name with " (group)".
        /// </summary>
        public static TagItem FromUserGroupFull(PatientThreadUserGroup userGroup, bool hasDuplicateName)
        {
            return new TagItem(
                TagIdentity.UserGroup(userGroup),
                BrushesHelper.GreyScale.Stone,
                BrushesHelper.GreyScale.Stone,
                hasDuplicateName ? userGroup.Name + " (group)" : userGroup.Name,
                null,
                null,
                _userGroupIconResource,
                _userGroupIcon,
                UserStatusType.None);
        }

        /// <summary>
        /// Null brushes fall back to transparent, and a null name makes ToString return an empty
        /// string.
        /// </summary>
        public static TagItem ForMock(
            int id,
            Brush borderBrush = null,
            Brush dotBrush = null,
            string name = null,
            string locationContext = null)
        {
            return new TagItem(
                TagIdentity.Mock(id),
                borderBrush ?? Brushes.Transparent,
                dotBrush ?? Brushes.Transparent,
                name,
                null,
                locationContext,
                null,
                _userIcon,
                default(UserStatusType));
        }

        /// <summary>
        /// Uses the same Mock(0) identity as ForMock(0), and isPlaceHolder makes it disabled so it
        /// cannot be picked.
        /// </summary>
        public static TagItem EmptySearchPlaceHolder(string searchTerm) =>
            new TagItem(
                TagIdentity.Mock(0),
                Brushes.Transparent,
                Brushes.Transparent,
                $"Sorry, we can't find any results for '{searchTerm}'. Please try again.",
                null,
                null,
                null,
                _userIcon,
                default(UserStatusType),
                isPlaceHolder: true);

        protected TagItem(
            TagIdentity id,
            Brush borderBrush,
            Brush dotBrush,
            string name,
            string email,
            string locationContext,
            string icon,
            IconKind composeIcon,
            UserStatusType userStatusType,
            bool isPlaceHolder = false,
            bool isDefault = false)
        {
            Id = id;
            BorderBrush = borderBrush;
            DotBrush = dotBrush;
            TitleBrush = BrushesHelper.GreyScale.Night;
            // The suffix is applied before the search terms are built, so a default item is also
            // found by its suffixed name.
            Name = isDefault ? name + " (default)" : name;
            Tooltip = email;
            LocationContext = locationContext;
            // Without an icon, a fallback path is stored, but IconVisible below checks the
            // original argument, so the fallback never counts as visible.
            Icon = icon ?? "../Resources/Empty-64.png";
            ComposeIcon = composeIcon;
            IconVisible = !icon.IsNullOrEmpty();
            // The terms are the name plus the part of the email before the first '@', so "a.b@c"
            // gives "a.b". An email without '@' is used whole.
            _searchTerms = LazyHelper.Create(() => email.IsNullOrEmpty() ?
                ImmutableArray.Create(Name) :
                ImmutableArray.Create(Name, email.Split('@')[0]));
            IsPlaceHolder = isPlaceHolder;
            IsEnabled = !isPlaceHolder;
            UserStatusType = userStatusType;
        }

        public TagIdentity Id { get; }
        public Brush BorderBrush { get; }
        public Brush DotBrush { get; }
        public UserStatusType UserStatusType { get; }
        public Brush TitleBrush { get; }
        public IconKind ComposeIcon { get; }
        public bool IsPlaceHolder { get; }
        public override bool IsEnabled { get; }
        public string Name { get; }
        public string Description => UserStatusType.GetDescription();
        public string LocationContext { get; }
        public string Tooltip { get; }
        public string Icon { get; }
        public bool IconVisible { get; }
        public bool EllipseVisible => !IconVisible;

        public ImmutableArray<string> GetSearchTerms() => _searchTerms.Value;
        /// <summary>
        /// A null LocationContext leaves a trailing space after the name.
        /// </summary>
        public string GetDisplayText() => $"{Name} {LocationContext}";
        public override string ToString() => Name ?? string.Empty;
        /// <summary>
        /// Icon is passed only when visible, so the fallback path stays hidden. The name is already
        /// suffixed, so copying a default item again yields "X (default) (default)".
        /// </summary>
        public TagItem CopyAsDefault() =>
            new TagItem(
                Id,
                BorderBrush,
                DotBrush,
                Name,
                Tooltip,
                LocationContext,
                IconVisible ? Icon : null,
                ComposeIcon,
                UserStatusType,
                IsPlaceHolder,
                true);
    }
}
