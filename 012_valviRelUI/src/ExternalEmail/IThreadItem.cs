/*
 * Common shape for thread entries: a unique id and a time with its offset.
 */
using System;

namespace valviRel.UI.ExternalEmail;

public interface IThreadItem
{
    string UniqueId { get; }

    DateTimeOffset HappenedAt { get; }
}
