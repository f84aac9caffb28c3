/*
 * Holds a fixed snapshot of a patient search: the query being entered, the wrapped list of
 * matching patients, the parameters those results came from, and the selected patient.
 */
using System.Collections.Immutable;
using valviRel.Shared.Patient;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Entities {
    public class PatientSearchData {
        public PatientSearchData(
            SearchParams currentQuery,
            WrappedResult<ImmutableArray<PatientInfo>> results,
            SearchParams resultSearch,
            PatientIdentity selectedPatient
        ) {
            CurrentQuery = currentQuery;
            Results = results;
            ResultSearch = resultSearch;
            SelectedPatient = selectedPatient;
        }

        /// <summary>
        /// Kept apart from ResultSearch, so Results may belong to a search other than CurrentQuery.
        /// </summary>
        public SearchParams CurrentQuery { get; }
        public WrappedResult<ImmutableArray<PatientInfo>> Results { get; }
        public SearchParams ResultSearch { get; }
        public PatientIdentity SelectedPatient { get; }
    }
}
