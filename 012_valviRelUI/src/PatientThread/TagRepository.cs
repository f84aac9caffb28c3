/*
 * Caches user tags and user-group tags, each paired with the entity it came from, and serves the
 * tag lists used for notes, replies, Florey responses and assignment. UpdateFromMapped replaces
 * both arrays at once, and every query reads whatever arrays are current. Until that first call,
 * every query returns empty results or null.
 */
using System.Collections.Immutable;
using System.Linq;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;
using valviRel.UI.Chain.GP.ChainContextView;
using valviRel.UI.Chain.Shared;

namespace valviRel.UI.PatientThread
{
    public class TagRepository
    {
        private ImmutableArray<(PatientThreadUser, TagItem)> _userTags = ImmutableArray<(PatientThreadUser, TagItem)>.Empty;
        private ImmutableArray<(PatientThreadUserGroup, TagItem)> _userGroupTags = ImmutableArray<(PatientThreadUserGroup, TagItem)>.Empty;

        public ImmutableArray<TagItem> GetTagsForManualNote()
        {
            return _userTags
                .ToImmutableArray(x => x.Item2);
        }

        public ImmutableArray<TagItem> GetTagsForFloreyResponses(TagItem defaultAssignee)
        {
            return _userGroupTags
                .Where(x => x.Item1.CanBeAssignedTickets() || x.Item2.Id.EqualsSafe(defaultAssignee?.Id))
                .ToImmutableArray(x=>x.Item2);
        }

        public ImmutableDictionary<TagIdentity, TagItem> GetNoteReplyTagsMap()
        {
            return _userTags
                .Select(x => x.Item2)
                .ToImmutableDictionaryOnKey(x => x.Id);
        }

        /// <summary>
        /// Users come first, then assignable groups plus the existing assignee's group. The result
        /// is sorted by tag type, then by display text.
        /// </summary>
        public ImmutableArray<TagItem> GetAssignees(TagItem existingAssignee)
        {
            return _userTags
                .Select(x => x.Item2)
                .Concat(
                    _userGroupTags
                        .Where(x => x.Item1.CanBeAssignedTickets() || x.Item2.Id.EqualsSafe(existingAssignee?.Id))
                        .Select(x => x.Item2)
                )
                .OrderBySafe(x => x.Id.Type)
                .ThenBySafe(x => x.ToString())
                .ToImmutableArray();
        }

        /// <summary>
        /// Users are searched before groups, so a user whose id matches wins over a group; returns
        /// null when nothing matches.
        /// </summary>
        public TagItem TryFind(TagIdentity id)
        {
            return _userTags
                .Select(x => x.Item2)
                .Concat(
                    _userGroupTags.Select(x => x.Item2)
                )
                .FirstOrDefault(x => x.Id.EqualsSafe(id));
        }

        public void UpdateFromMapped(
            ImmutableArray<(PatientThreadUser, TagItem)> userTags, 
            ImmutableArray<(PatientThreadUserGroup, TagItem)> userGroupTags
        )
        {
            _userTags = userTags;
            _userGroupTags = userGroupTags;
        }
    }
}
