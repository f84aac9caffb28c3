using Valvirel.Library.Extensions;
using valviRel.Shared.MedicalRecord;

namespace valviRel.SystemProvider.ALTATEC
{
    public static class AltatecPatientSearchHelper
    {
        public static string SanitiseSearch(string query)
        {
            // A null or empty query is returned unchanged.
            if (query.IsNullOrEmpty()) return query;
            
            var query2 = query.ReplaceWhitespace("").Replace("-","");//Do NOT support whitespace
            var validity = NhsNumberHelper.GetNhsNumberValidity(query2);

            // The stripped form is used only when it is a valid NHS number; any other query keeps
            // its original spacing and hyphens.
            return validity == NhsNumberHelper.NhsNumberValidity.Valid ? query2: query;
        }
    }
}
