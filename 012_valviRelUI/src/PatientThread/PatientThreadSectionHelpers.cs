/*
 * Turns a note's message segments into display sections. Text segments become unstyled text
 * sections, and user and user-group tags become tag sections built from the tagged user or group.
 */
using System;
using System.Collections.Immutable;
using valviRel.ServiceLayer.Entities;
using valviRel.UI.Shared;
using Valvirel.Library.Extensions;

namespace valviRel.UI.PatientThread
{
    public static class PatientThreadSectionHelpers
    {
        public static ImmutableArray<ISection> GetSections(this PatientThreadNote note)
        {
            // A null note or a default segment array gives an empty result instead of failing when
            // enumerated.
            return note?.Message.Segments is { IsDefault: false } segments ? ToSections(segments) : ImmutableArray<ISection>.Empty;
        }
        
        public static ImmutableArray<ISection> ToSections(this ImmutableArray<NoteSegment> segments)
        {
            // Any segment type other than the three handled here throws
            // ArgumentOutOfRangeException, so each new segment type needs its own arm.
            return segments.ToImmutableArray(seg => seg.Type switch
            {
                NoteSegment.SegmentType.Text => Mapper<NoteTextSegment>.Map<NoteSegment, ISection>(seg, x => new TextSection(x.Text, TextSection.StyleFlags.None)),
                NoteSegment.SegmentType.Tag => Mapper<NoteTagSegment>.Map<NoteSegment, ISection>(seg, x => new TagSection(TagItem.FromUserForReplyTags(x.User))),
                NoteSegment.SegmentType.UserGroupTag => Mapper<NoteUserGroupTagSegment>.Map<NoteSegment, ISection>(seg, x => new TagSection(TagItem.FromUserForReplyTags(x.UserGroup))),
                _ => throw new ArgumentOutOfRangeException()
            });
        }
    }

}
