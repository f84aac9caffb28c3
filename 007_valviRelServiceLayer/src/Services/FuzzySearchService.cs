/*
 * Scores how closely a search term matches content with FuzzySharp's partial token-set ratio, on a
 * scale from 0 to 100.
 */
using FuzzySharp;

using valviRel.ServiceLayer.Interfaces;

namespace valviRel.ServiceLayer.Services
{
    public class FuzzySearchService : IFuzzySearchService
    {
        public int MaximumScore => 100;
        public int MinimumScore => 0;

        public int GetScore(string searchTerm, string content)
        {
            return Fuzz.PartialTokenSetRatio(searchTerm, content);
        }
    }
}
