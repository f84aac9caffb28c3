using System;
using System.Collections;
using valviRel.ServiceLayer.Entities;
using Valvirel.Library.Extensions;

namespace valviRel.UI.ExternalEmail
{
    /// <summary>
    /// A directory contact with how closely each of its fields matches the search term. The
    /// directory groups these by organisation and hides those whose best score is too low.
    /// </summary>
    public class EmailContactWithSearchScores
    {
        public EmailContactWithSearchScores(EmailContact emailContact)
        {
            EmailContact = emailContact;
        }

        public EmailContact EmailContact { get; }

        public int EmailAddressScore { get; set; }
        public int DisplayNameScore { get; set; }
        public int ServiceScore { get; set; }
        public int InstitutionScore { get; set; }

        public int HighestScore => Math.Max(Math.Max(EmailAddressScore, DisplayNameScore), Math.Max(ServiceScore, InstitutionScore));

        public string DisplayOrganisationName => EmailContact.DisplayOrganisationName;
        public string DisplayName => EmailContact.DisplayName;
        public string EmailAddress => EmailContact.EmailAddress;

        /// <summary>
        /// Orders by organisation, then best match first, then by name.
        /// </summary>
        public static IComparer ToComparable() => new ScoreComparer();

        private class ScoreComparer : IComparer
        {
            public int Compare(object x, object y) => _Key(x).CompareTo(_Key(y));

            private static IComparable _Key(object item) => item is EmailContactWithSearchScores c
                ? ComparerHelper.ToComparableParams(c.DisplayOrganisationName, -c.HighestScore, c.DisplayName)
                : ComparerHelper.ToComparableParams();
        }
    }
}
