/*
 * Checks coded numeric consultation items against a fixed table of allowed SNOMED codes, each with
 * one expected unit and an inclusive value range. It also builds a masked JSON view of items for
 * logging. ValidateConsultationItems collects every problem as a message instead of stopping at
 * the first, so callers can report them all at once. GetRedactedConsultationItems keeps structural
 * fields such as type, unit, code scheme and text label, and replaces identifying or clinical
 * values with '***'.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using valviRel.Domain;
using valviRel.ServiceLayer.Interfaces;
using valviRel.Shared.DTO.AmbientScribe;

namespace valviRel.ServiceLayer.Services.AmbientScribe.Services;

/// <summary>
/// One immutable row of the allowed-code table: a code, the single unit accepted for it, and
/// inclusive bounds on its value.
/// </summary>
public class ObservableEntity
{
    public ObservableEntity(string code, UnitEnum unit, double minimum, double maximum)
    {
        Code = code;
        Unit = unit;
        Minimum = minimum;
        Maximum = maximum;
    }

    public string Code { get; }
    public UnitEnum Unit { get; }
    public double Minimum { get; }
    public double Maximum { get; }
}

public class ConsultationItemsValidator : IConsultationItemValidator
{
    /// <summary>
    /// Each code appears once, which the Single lookup during validation relies on. Bounds are
    /// inclusive, so the Metres row accepts 0.1 through 3 and rejects 3.01.
    /// </summary>
    static readonly ObservableEntity[] _allowedCodes =
    [
        new("72313002", UnitEnum.BloodPressure, 1, 350),
        new("1091811000000102", UnitEnum.BloodPressure, 1, 300),
        new("27113001", UnitEnum.Kilograms, 0.1, 500),
        new("248333004", UnitEnum.Metres, 0.1, 3),
        new("415974002", UnitEnum.Celsius, 1, 50),
        new("18491006", UnitEnum.LitresPerMinute, 1, 800),
        new("431314004", UnitEnum.Percent, 1, 100),
        new("86290005", UnitEnum.BreathsPerMinute, 1, 150),
        new("15527001", UnitEnum.Seconds, 0, 60),
        new("364075005", UnitEnum.BeatsPerMinute, 0, 350),
    ];

    /// <summary>
    /// Items without a CodedTerm are skipped. Every coded term of an item is checked in turn, and
    /// the first check that fails adds one message before moving to the next term, so an item with
    /// two terms can yield two messages. An empty array means everything passed.
    /// </summary>
    public string[] ValidateConsultationItems(List<ConsultationItemDto> consultationItems)
    {
        var codedConsultationItems = consultationItems.Where(c => c.CodedTerm != null).ToList();
        var validationErrors = new List<string>();
        foreach (var codedConsultationItem in codedConsultationItems)
        {
            var numericItem = codedConsultationItem.NumericItem;
            var codedTerms = codedConsultationItem.CodedTerm;
            foreach (var code in codedTerms)
            {
                // A missing NumericItem is reported once per coded term, before the scheme or the
                // code is examined.
                if (numericItem == null)
                {
                    validationErrors.Add(
                        $"NumericItem not provided for consultation item with CodedTerm '{code.Term}'");
                    continue;
                }

                if (code.CodeScheme != SchemeEnum.SNOMED)
                {
                    validationErrors.Add($"Code scheme '{code.CodeScheme}' is not allowed");
                    continue;
                }

                // Codes are matched as exact strings.
                var isAllowedCode = _allowedCodes.Select(ac => ac.Code).Contains(code.Code);
                if (!isAllowedCode)
                {
                    validationErrors.Add($"SNOMED code '{code.Term}' is not in the allowed list");
                    continue;
                }

                var allowedCode = _allowedCodes.Single(ac => ac.Code == code.Code);

                // Units are checked before the range, so a value is never compared against bounds
                // meant for a different unit.
                if (allowedCode.Unit != numericItem.Unit)
                {
                    validationErrors.Add(
                        $"Incorrect units provided for '{code.Term}', expected: '{allowedCode.Unit}', " +
                        $"received: '{numericItem.Unit}'");
                    continue;
                }

                // For example, a Percent value of 0 against bounds 1 to 100 is reported as out of
                // range, while 100 is accepted.
                if (numericItem.Value < allowedCode.Minimum || numericItem.Value > allowedCode.Maximum)
                {
                    validationErrors.Add(
                        $"Value for '{code.Term}' out of range, expected between '{allowedCode.Minimum}' " +
                        $"and '{allowedCode.Maximum}', received: '{numericItem.Value}'");
                }
            }
        }

        return validationErrors.ToArray();
    }

    /// <summary>
    /// Returns null for null input and '[]' for an empty list. Each item becomes a dictionary so
    /// that only the chosen keys reach the JSON. Optional keys appear only when their field is
    /// filled, which shows which fields were used without revealing what they contain.
    /// </summary>
    public string GetRedactedConsultationItems(List<ConsultationItemDto> consultationItems)
    {
        if (consultationItems == null)
            return null;

        var redactedItems = new List<object>();

        foreach (var item in consultationItems)
        {
            var redactedItem = new Dictionary<string, object>
            {
                ["id"] = "***",
                ["type"] = item.Type,
            };
            if (!string.IsNullOrEmpty(item.TextValue))
            {
                redactedItem["textValue"] = "***";
            }
            if (!string.IsNullOrEmpty(item.FreeText))
            {
                redactedItem["freeText"] = "***";
            }
            if (!string.IsNullOrEmpty(item.TextLabel))
            {
                // TextLabel is the only text field copied through unmasked.
                redactedItem["textLabel"] = item.TextLabel;
            }
            if (item.Date != null)
            {
                redactedItem["date"] = "***";
            }
            if (item.NumericItem != null)
            {
                // The unit stays visible while the numeric value is masked.
                redactedItem["numericItem"] = new Dictionary<string, object>
                {
                    ["value"] = "***",
                    ["unit"] = item.NumericItem.Unit
                };
            }
            // For each term only the code scheme survives; code, term and description ID are all
            // masked.
            if (item.CodedTerm != null && item.CodedTerm.Any())
            {
                var redactedCodedTerms = item.CodedTerm.Select(term => new Dictionary<string, object>
                {
                    ["code"] = "***",
                    ["codeScheme"] = term.CodeScheme,
                    ["term"] = "***",
                    ["descriptionId"] = "***"
                }).ToList();
                redactedItem["codedTerm"] = redactedCodedTerms;
            }

            redactedItems.Add(redactedItem);
        }

        return JsonSerializer.Serialize(redactedItems, new JsonSerializerOptions { WriteIndented = true });
    }
}
