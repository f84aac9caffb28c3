/*
 * Maps string keys to entries that each carry a nullable conversation type. Both types are
 * immutable and are set only through their constructors.
 */
using System;
using System.Collections.Immutable;

namespace valviRel.Shared.DTO.RecordView;

public class RecordViewSolveLinCollection
{
    public RecordViewSolveLinCollection(ImmutableDictionary<string, RecordViewSolveLinData> recordViewSolveLinData)
    {
        this.RecordViewSolveLinData = recordViewSolveLinData;
    }

    public ImmutableDictionary<string, RecordViewSolveLinData> RecordViewSolveLinData { get; }
}

public class RecordViewSolveLinData
{
    /// <summary>
    /// A null type is stored as given.
    /// </summary>
    public RecordViewSolveLinData(RecordViewConversationType? type)
    {
        this.Type = type;
    }

    public RecordViewConversationType? Type { get; }
}
