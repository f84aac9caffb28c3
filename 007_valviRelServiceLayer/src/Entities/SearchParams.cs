using System;
using valviRel.Domain;

namespace valviRel.ServiceLayer.Entities
{
    /// <summary>A patient search as the user entered it: free text, structured fields or a PDS lookup.</summary>
    public abstract class SearchParams
    {
        public abstract SearchType Type { get; }
    }

    public class SearchParamsQuery : SearchParams
    {
        public SearchParamsQuery(string query) => Query = query;

        public override SearchType Type => SearchType.QueryString;
        public string Query { get; }
    }

    public class SearchParamsStructured : SearchParams
    {
        public SearchParamsStructured(string nhsNumber, string firstName, string lastName)
        {
            NhsNumber = nhsNumber;
            FirstName = firstName;
            LastName = lastName;
        }

        public override SearchType Type => SearchType.Structured;
        public string NhsNumber { get; }
        public string FirstName { get; }
        public string LastName { get; }
    }

    public class SearchParamsPds : SearchParams
    {
        public SearchParamsPds(string nhsNumber, DateTime dateOfBirth)
        {
            NhsNumber = nhsNumber;
            DateOfBirth = dateOfBirth;
        }

        public override SearchType Type => SearchType.Pds;
        public string NhsNumber { get; }
        public DateTime DateOfBirth { get; }
    }
}
