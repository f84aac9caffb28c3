using System;
using valviRel.Shared;
using valviRel.Shared.MedicalRecord;

namespace valviRel.SystemProvider.SystmOne;

internal static class SystmOneEnumExtensions
{
    /// <summary>
    /// Only Minor and Significant (sent as Major) map; any other value throws instead of sending an unknown label.
    /// </summary>
    public static string ToSystmOne(this Severity severity)
        => severity switch
        {
            Severity.Minor => "Minor",
            Severity.Significant => "Major",
            _ => throw new ArgumentOutOfRangeException(nameof(severity), severity, null),
        };
}
