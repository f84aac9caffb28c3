/*
 * Lists the outcomes that a signposting step can report.
 */
namespace Valvirel.Library.Extensions.Analytics.Trackers;

public enum SignpostingOutcome
{
    NoClassification,
    UnderAge,
    MultipleClassification,
    ExactlyOneClassification,
    ExcludedByExperiment,
    TranslationEnabled
}
