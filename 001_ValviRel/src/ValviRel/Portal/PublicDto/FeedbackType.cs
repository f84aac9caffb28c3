/*
 * Lists the kinds of feedback, with None as the default value 0.
 */
namespace valviRel.Portal.PublicDto
{
    public enum FeedbackType
    {
        None,
        Bug,
        Improvement,
        ClinicalContent,
        FeedbackWindow,
        HappyFaceSummary,
        SadFaceSummary,
        ReferChain,
    }
}
