/*
 * Declares fuzzy scoring of content against a search term, with the score bounds exposed as
 * MinimumScore and MaximumScore.
 */
namespace valviRel.ServiceLayer.Interfaces
{
    public interface IFuzzySearchService
    {
        int MaximumScore { get; }
        int MinimumScore { get; }
        int GetScore(string searchTerm, string content);
    }
}
