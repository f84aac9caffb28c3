/*
 * A reason for calling, with its description, reason text, search terms and sections. Both
 * factories create visible, user-created reasons that have empty search terms and sections and a
 * fresh random GUID as the id.
 */
using System.Collections.Immutable;

namespace valviRel.ServiceLayer.Entities
{
    public class ReasonForCalling : IReasonForCalling
    {
        public static ReasonForCalling CreateEmptyFromSearch(string search)
        {
            // String concatenation treats a null search as empty, so the description then ends in
            // ''; the raw search becomes the Reason.
            string description = "No results - click to create for '" + search + "'";

            // Every call makes a new id, so two entries created from the same search text still
            // differ by Id.
            return new ReasonForCalling(
                id: System.Guid.NewGuid().ToString(),
                isVisible: true,
                description: description,
                reason: search,
                searchTerms: ImmutableArray<string>.Empty,
                sections: ImmutableArray<ReasonSectionInfo>.Empty,
                isUserCreated: true);
        }

        public static ReasonForCalling CreateEmptyFromButton()
        {
            // Same shape as the search variant but with an empty description and a null Reason, so
            // code that reads Reason must allow null.
            return new ReasonForCalling(
                id: System.Guid.NewGuid().ToString(),
                isVisible: true,
                string.Empty,
                reason: null,
                searchTerms: ImmutableArray<string>.Empty,
                sections: ImmutableArray<ReasonSectionInfo>.Empty,
                isUserCreated: true);
        }
        
        public ReasonForCalling(string id, bool isVisible, string description, string reason, ImmutableArray<string> searchTerms, ImmutableArray<ReasonSectionInfo> sections, bool isUserCreated)
        {
            Id = id;
            IsVisible = isVisible;
            Description = description;
            Reason = reason;
            SearchTerms = searchTerms;
            Sections = sections;
            IsUserCreated = isUserCreated;
        }

        public string Id { get; }
        public bool IsVisible { get; }
        public string Description { get; }
        public string Reason { get; }
        public ImmutableArray<string> SearchTerms { get; }
        public ImmutableArray<ReasonSectionInfo> Sections { get; }
        public bool IsUserCreated { get; }
    }
}
