/*
 * Keeps a lazily built, immutable map from concept ID to a SNOMED code paired with a template
 * flag, and answers queries against it. The list methods scan every entry, drop deprecated codes
 * and copy the rest into a new immutable array on each call. Some of them also filter by the
 * template flag or by the Unknown hierarchy. Lookup by concept ID reads the dictionary directly
 * and skips the deprecation filter. The two factory helpers build the map's value tuples and
 * differ only in the template flag.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Library.Extensions;

namespace valviRel.Shared.MedicalCodes {
    
    public static partial class SnomedCodes
    {
        /// <summary>
        /// The dictionary is built only when _mapCodes is first read, and the Lazy wrapper returns
        /// that same instance for every later read.
        /// </summary>
        private static readonly Lazy<ImmutableDictionary<string, (SnomedCodes.SharedSnomedCode code, bool isTemplate)>> _mapCodesLazy;

        private static ImmutableDictionary<string, (SnomedCodes.SharedSnomedCode code, bool isTemplate)> _mapCodes =>
            _mapCodesLazy.Value;

        public static ImmutableArray<SnomedCodes.SharedSnomedCode> GetAll()
        {
            return _mapCodes.Values
                .Where(x => !x.code.IsDeprecated)
                .Select(x => x.code)
                .ToImmutableArray();
        }

        public static ImmutableArray<SnomedCodes.SharedSnomedCode> GetAllTemplateCodes()
        {
            return _mapCodes.Values
                .Where(x => x.isTemplate && !x.code.IsDeprecated)
                .Select(x => x.code)
                .ToImmutableArray();
        }

        public static ImmutableArray<SnomedCodes.SharedSnomedCode> GetAllNonObservableEntityCodes()
        {
            return _mapCodes.Values
                .Where(x =>
                    x.code.Hierarchy == Hierarchy.Unknown && !x.code.IsDeprecated)
                .Select(x =>
                    x.code)
                .ToImmutableArray();
        }

        public static SnomedCodes.SharedSnomedCode GetByConceptId(string conceptId)
        {
            (SnomedCodes.SharedSnomedCode code, bool isTemplate)? nullable =
                _mapCodes.TryGetStruct(conceptId);
            // A missing key yields null instead of throwing, while a deprecated code is still
            // returned.
            if (!nullable.HasValue)
                return null;
            return nullable.GetValueOrDefault().code;
        }

        private static (SnomedCodes.SharedSnomedCode code, bool isTemplate) _CreateTemplate(
            string conceptId,
            string term,
            string descriptionId,
            Hierarchy hierarchy = Hierarchy.Unknown,
            bool isDeprecated = false)
        {
            return (new SnomedCodes.SharedSnomedCode(conceptId, term, descriptionId, hierarchy, isDeprecated), true);
        }

        private static (SnomedCodes.SharedSnomedCode code, bool isTemplate) _CreateNonTemplate(
            string conceptId,
            string term,
            string descriptionId,
            Hierarchy hierarchy = Hierarchy.Unknown,
            bool isDeprecated = false)
        {
            return (new SnomedCodes.SharedSnomedCode(conceptId, term, descriptionId, hierarchy, isDeprecated), false);
        }
    }
}
