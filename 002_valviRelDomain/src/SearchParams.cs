/*
 * Models patient search input as three immutable shapes under one abstract base. They are a
 * free-text query, structured NHS number and name fields, and an NHS number with a date of birth
 * for PDS. Each subclass fixes its own Type, so callers can switch on Type and cast to the
 * matching subclass.
 */
using System;

namespace valviRel.Domain
{
    public abstract class SearchParams
    {
        public abstract SearchType Type { get; }
    }

    public class SearchParamsQuery : SearchParams
    {
        public override SearchType Type { get; } = SearchType.QueryString;

        public SearchParamsQuery(string query)
        {
            Query = query;
        }

        public string Query { get; }
    }

    public class SearchParamsStructured : SearchParams
    {
        public override SearchType Type { get; } = SearchType.Structured;

        /// <summary>
        /// No field is required here; any of the three may be null or empty, as they are stored
        /// unchecked.
        /// </summary>
        public SearchParamsStructured(string nhsNumber, string firstName, string lastName)
        {
            NHSNumber = nhsNumber;
            FirstName = firstName;
            LastName = lastName;
        }

        public string NHSNumber { get; }
        public string FirstName { get; }
        public string LastName { get; }
    }

    public class SearchParamsPds : SearchParams
    {
        public override SearchType Type { get; } = SearchType.Pds;
        
        public SearchParamsPds(string nhsNumber, DateTime dateOfBirth)
        {
            NHSNumber = nhsNumber;
            DateOfBirth = dateOfBirth;
        }

        public string NHSNumber { get; }
        public DateTime DateOfBirth { get; }
    }
}
