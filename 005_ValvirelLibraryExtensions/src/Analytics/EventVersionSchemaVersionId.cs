namespace Valvirel.Library.Extensions.Analytics;

/// <summary>
/// Event schema versions pinned by some events; the number is what is sent as eventVersion.
/// </summary>
public enum EventVersionSchemaVersionId
{
    Version_1_2023_03 = 1,
    Version_3_2023_0920 = 3,
}
