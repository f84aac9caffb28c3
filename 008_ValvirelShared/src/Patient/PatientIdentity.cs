/*
 * Holds the set of identifiers known for one patient and decides when two such sets refer to the
 * same person. Every construction path except the serializer one passes the ids through
 * _CombineGroupAndSanitiseIdsStableOrder, which drops nulls, groups the ids by type in type order
 * and removes duplicates within each type, logging suspicious merges. Lookups filter the stored
 * array by type tag and by concrete class. Matching counts one shared id of the same type as
 * enough. The nested comparer and the lazily built structural key give two separate notions of
 * equality.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.Classes;
using valviRel.Shared.DTO;
using Valvirel.Library.Extensions;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Serilog;

namespace valviRel.Shared.Patient
{
    public class PatientIdentity
    {
        /// <summary>
        /// Returns null when no argument is given or every argument is null; otherwise the non-null
        /// ids are grouped and deduplicated.
        /// </summary>
        public static PatientIdentity TryCreateFromSetIdentities(params IPatientIdentifer[] identifiers)
        {
            var nonNullIds = identifiers.FilterNotNullImmutableArray();
            if (!nonNullIds.Any())
            {
                return null;
            }
            return new PatientIdentity(_CombineGroupAndSanitiseIdsStableOrder(nonNullIds), Unit.Instance);
        }

        /// <summary>
        /// No longer need to handle nulls - but leave for json compatability
        /// </summary>
        [JsonConstructor]
        [Obsolete("Prefer other constructor. This constructor is just for serializer.")]
        public PatientIdentity(ImmutableArray<IPatientIdentifer> identifers)
            : this(identifers, Unit.Instance)
        {
        }

        /// <summary>
        /// The first identifier is placed before the rest, and nulls anywhere, the first included,
        /// are dropped, so the result can hold no identifiers at all.
        /// </summary>
        public PatientIdentity(IPatientIdentifer identifier, params IPatientIdentifer[] identifiers)
            : this(_CombineGroupAndSanitiseIdsStableOrder(new[] { identifier }.Concat(identifiers).ToImmutableArray()), Unit.Instance)
        {
        }

        /// <summary>
        /// The Unit parameter only separates this signature from the serializer constructor, which
        /// takes the same array type; callers pass an array that is already sanitised.
        /// </summary>
        private PatientIdentity(ImmutableArray<IPatientIdentifer> identifers, Unit privateCtorSignatureDiscriminator)
        {
            Identifers = identifers;
            // The key is built on first use from the ids ordered by type, so only callers of
            // GetStructuralEquality pay for it.
            _structuralEquality = LazyHelper.Create(
                () => CollectionKey.Create(identifers.OrderBySafe(x => x.Type)), true);
        }

        public PatientIdentity Combine(PatientIdentity other)
        {
            if (other == null)
            {
                // A null other returns this same instance.
                return this;
            }

            // This instance's ids come before those of other, so after deduplication the first id
            // of each type comes from this identity whenever it has one of that type.
            return new PatientIdentity(_CombineGroupAndSanitiseIdsStableOrder(Identifers.AddRange(other.Identifers)), Unit.Instance);
        }

        public ImmutableArray<IPatientIdentifer> Identifers { get; }

        /// <summary>
        /// Display name of the first identifier when ordered by identifier type,
        /// or "unknown" when there are no identifiers.
        /// </summary>
        [CanBeNull]
        public string DisplayName()
        {
            return Identifers.OrderBySafe(x => x.Type).FirstOrDefault()?.DisplayName() ?? "unknown";
        }

        public string AllIdentitiesDisplay()
        {
            // Lists every id in stored order, unlike DisplayName, which picks only one.
            return Identifers.Select(x => x.DisplayName()).ToCommaSeperated();
        }

        public PatientExternalIdentityDto ToPatientExternalIdentityDto()
        {
            return new PatientExternalIdentityDto
            {
                PatientExternalIds = ToPatientExternalIdListDto()
            };
        }

        public ImmutableArray<PatientExternalIdDto> ToPatientExternalIdListDto()
        {
            // Each identifier converts itself to the shared external form, which is then mapped to
            // its DTO, keeping the stored order.
            return _GetExternalIds().ToImmutableArray(PatientExternalIdDto.CreateFromShared);
        }

        [CanBeNull]
        public string GetNhsNumber()
        {
            var id = _IdentifiersOfType<NhsNumber>(PatientIdentifierType.NhsNumber);
            // When several NHS numbers were merged, the first in stored order is returned; null
            // when there is none.
            return id.FirstOrDefault()?.NHSNumber;
        }

        [CanBeNull]
        public string GetChiNumber()
        {
            var id = _IdentifiersOfType<ChiNumber>(PatientIdentifierType.ChiNumber);
            // Same rule as GetNhsNumber: first CHI number in stored order, or null.
            return id.FirstOrDefault()?.CHINumber;
        }

        [CanBeNull]
        public AltatecId GetAltatecIdFor(int cdb)
        {
            // Several AltatecIds can share a Cdb after a merge, and then the first one wins.
            return _FilterTypes<AltatecId>(PatientIdentifierType.AltatecId, x => x.Cdb == cdb).FirstOrDefault();
        }

        /// <summary>
        /// dev debug helper
        /// </summary>
        public ImmutableArray<AltatecId> GetAllAltatecIds()
        {
            // Filters by class only and ignores the Type tag, unlike the other lookups.
            return Identifers.OfType<AltatecId>().ToImmutableArray();
        }

        /// <summary>
        /// Use this if it doesn't matter which Altatec data provider we get the id for
        /// </summary>
        [CanBeNull]
        public AltatecId GetAltatecIdIfOne()
        {
            // Zero or several AltatecIds both give null, so an id is never chosen arbitrarily across
            // organisations.
            return _GetMatchedIdentifierIfOne<AltatecId>(PatientIdentifierType.AltatecId);
        }

        [CanBeNull]
        public VisionId GetVisionIdFor(string nationalCode)
        {
            // An exact string match on the national code gives the first match in stored order; a
            // null nationalCode matches only ids whose code is also null.
            return _FilterTypes<VisionId>(PatientIdentifierType.VisionId, x => x.NationalCode == nationalCode).FirstOrDefault();
        }

        [CanBeNull]
        public SystmOnePseudoNumber GetSystmOneIdFor(string nationalCode)
        {
            // Same first-match rule as GetVisionIdFor, applied to SystmOne pseudo numbers.
            return _FilterTypes<SystmOnePseudoNumber>(PatientIdentifierType.SystmOnePseudoNumber, x => x.NationalCode == nationalCode).FirstOrDefault();
        }

        /// <summary>
        /// Given two patient identities, decide if they refer to the same person.
        /// This is done by:
        /// 1). First checking using reference equality, if they are equal return true
        /// 2). Because we won't know about some patient ids we don't check with reflexive property
        ///     eg if id1 is ALTATEC and id2 is NHS number we don't know about the equivalence relationship.
        ///       IE It's possible to have different ALTATEC ids for different organisations.
        /// 3). For each patient id in first list, if the other patient contains that id then they refer to the same person
        ///   E.g. nhs_number, id:2 || nhs_number, id:5 == true
        ///      altatec, id:4 && altatec, id:10 == false
        ///      nhs_number, id:1 && altatec, id:10 == false
        /// </summary>
        public bool IdentifiesSamePatient(PatientIdentity other)
        {
            // A null other never matches, even when this identity itself has no ids.
            if (other == null)
            {
                return false;
            }

            // check for reference equality
            if (Equals(other))
            {
                return true;
            }

            // Otherwise the id-by-id comparison of the static overload decides.
            return IdentifiesSamePatient(Identifers, other.Identifers);
        }

        public static bool IdentifiesSamePatient(ImmutableArray<IPatientIdentifer> idents1, ImmutableArray<IPatientIdentifer> idents2)
        {
            // An empty list matches nothing, not even another empty one.
            if (idents1.IsEmpty || idents2.IsEmpty)
            {
                return false;
            }

            // Only ids of the same type are compared, and one shared id is enough. {NHS A, ALTATEC
            // 1_4} against {ALTATEC 1_4} is true, while ALTATEC 1_4 against ALTATEC 2_4 is false.
            var dict2 = idents2.GroupByToImmutableDictionary(x => x.Type);
            // Each id of the first list checks only the ids of its own type in the second list,
            // which were grouped once above; the loop returns on the first match.
            foreach (var identifier in idents1)
            {
                // A type absent from the second list yields null here and is skipped.
                var sameTypeIdentifiers = dict2.TryGet(identifier.Type, default(ImmutableList<IPatientIdentifer>));
                if (sameTypeIdentifiers != null && sameTypeIdentifiers.Any(o => identifier.EqualsSafe(o)))
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasPatientIdentifierForOrganisation(string nationalCode, int? altatecCdb)
        {
            // The result is true as soon as any one id fits the organisation, and Any stops there
            // without looking at the later ids.
            return Identifers.Any(x =>
            {
                switch (x.Type)
                {
                    // NHS and CHI numbers count for any organisation, whatever the arguments are.
                    case PatientIdentifierType.NhsNumber:
                    case PatientIdentifierType.ChiNumber:
                        return true;
                    case PatientIdentifierType.AltatecId:
                        if (x is AltatecId altatecId)
                        {
                            // With no altatecCdb this comparison is always false, because an int
                            // never equals null.
                            return altatecId.Cdb == altatecCdb;
                        }
                        // Reached only when the Type tag says AltatecId but the object is another
                        // class; such an id counts only when no Cdb was asked for.
                        return !altatecCdb.HasValue;
                    case PatientIdentifierType.SystmOnePseudoNumber:
                        // An object of another class gives null here, which equals nationalCode
                        // only when that is null too.
                        return (x as SystmOnePseudoNumber)?.NationalCode == nationalCode;
                    case PatientIdentifierType.VisionId:
                        return (x as VisionId)?.NationalCode == nationalCode;
                    case PatientIdentifierType.None:
                    default:
                        // An id of type None or of an unlisted type throws, unless an earlier id
                        // has already returned true.
                        throw new ArgumentOutOfRangeException();
                }
            });
        }

        /// <summary>
        /// Equality here means IdentifiesSamePatient, which is not transitive: {NHS A, ALTATEC 1_4}
        /// matches both {NHS A} and {ALTATEC 1_4}, which do not match each other.
        /// </summary>
        public static IEqualityComparer<PatientIdentity> EqualityComparer { get; } = new PatientIdentityEqualityComparer();

        public CollectionKey<IPatientIdentifer> GetStructuralEquality()
        {
            // The key is created once and then reused, as the identifiers never change.
            return _structuralEquality.Value;
        }

        private ImmutableArray<PatientExternalId> _GetExternalIds()
        {
            return Identifers.ToImmutableArray(x => x.ToPatientExternalId());
        }

        [CanBeNull]
        private T _GetMatchedIdentifierIfOne<T>(PatientIdentifierType type)
            where T : class, IPatientIdentifer
        {
            var ids = _IdentifiersOfType<T>(type);
            // Zero matches and several matches both give null.
            if (ids.Length != 1)
            {
                return null;
            }
            return ids[0];
        }

        private ImmutableArray<T> _IdentifiersOfType<T>(PatientIdentifierType type)
            where T : class, IPatientIdentifer
        {
            // An id is kept only when it carries the type tag and is also of class T; a mismatch
            // in either drops it.
            return Identifers.Where(x => x.Type == type).OfType<T>().ToImmutableArray();
        }

        private IEnumerable<T> _FilterTypes<T>(PatientIdentifierType type, Func<T, bool> predicate)
            where T : IPatientIdentifer
        {
            // This is lazily evaluated, so the predicate runs only as the caller enumerates, and
            // the FirstOrDefault callers stop at the first match.
            return Identifers.Where(x => x.Type == type).OfType<T>().Where(predicate);
        }

        private static ImmutableArray<IPatientIdentifer> _CombineGroupAndSanitiseIdsStableOrder(ImmutableArray<IPatientIdentifer> identifiers)
        {
            // Example: [ALTATEC 1_4, null, NHS A, ALTATEC 1_4, NHS B] becomes an NHS group [A, B]
            // and an ALTATEC group [1_4]. The groups are placed by type key, and each keeps its
            // first-seen order.
            return identifiers.WhereNotNull()
                .GroupBy(x => x.Type)
                .OrderBySafe(x => x.Key)
                .ToImmutableArrayMany(grp => _CombineTypesStableOrder(grp, grp.Key));
        }

        private static IEnumerable<IPatientIdentifer> _CombineTypesStableOrder(IEnumerable<IPatientIdentifer> ids, PatientIdentifierType type)
        {
            // Each known type passes the _LogCombined overload that matches its T; type None or
            // any unlisted type throws, which fails the whole construction.
            switch (type)
            {
                case PatientIdentifierType.NhsNumber:
                    return _Distinct<NhsNumber>(ids, _LogCombined);
                case PatientIdentifierType.ChiNumber:
                    return _Distinct<ChiNumber>(ids, _LogCombined);
                case PatientIdentifierType.AltatecId:
                    return _Distinct<AltatecId>(ids, _LogCombined);
                case PatientIdentifierType.SystmOnePseudoNumber:
                    return _Distinct<SystmOnePseudoNumber>(ids, _LogCombined);
                case PatientIdentifierType.VisionId:
                    return _Distinct<VisionId>(ids, _LogCombined);
                case PatientIdentifierType.None:
                default:
                    throw new ArgumentOutOfRangeException(nameof(type), type.ToString());
            }
        }

        private static ImmutableArray<T> _Distinct<T>(IEnumerable<IPatientIdentifer> ids, Action<ImmutableArray<T>> fnLogCombined)
            where T : IPatientIdentifer
        {
            // Distinct uses the class's value equality and keeps the first occurrence of each
            // value; OfType drops any item whose tag says T but whose class differs.
            var unique = ids.OfType<T>().Distinct().ToImmutableArray();

            // Logging happens only when more than one distinct id of this type remains; exact
            // duplicates are merged without a log entry.
            if (unique.Length > 1)
            {
                fnLogCombined(unique);
            }

            return unique;
        }

        private static void _LogCombined(ImmutableArray<NhsNumber> unique)
        {
            if (unique.Length > 1)
            {
                // The numbers are redacted before they reach the log.
                Log.Information("Attempt to combine Multiple NHS Numbers: {nhsNumbers}", unique.ToCommaSeperated(x => x.NHSNumber.RedactNhsNumber()));
            }
        }

        private static void _LogCombined(ImmutableArray<ChiNumber> unique)
        {
            if (unique.Length > 1)
            {
                // CHI numbers go through the same redaction helper as NHS numbers.
                Log.Information("Attempt to combine Multiple CHI Numbers: {chiNumbers}", unique.ToCommaSeperated(x => x.CHINumber.RedactNhsNumber()));
            }
        }

        private static void _LogCombined(ImmutableArray<AltatecId> combined)
        {
            // Distinct ids that share a Cdb must differ in SystemId: 1_4 with 1_5 logs, while 1_4
            // with 2_4 does not.
            if (combined.GroupBy(x => x.Cdb).Any(grp => grp.Count() > 1))
            {
                var ids = combined.ToCommaSeperated(x => x.DisplayName());
                Log.Information("Attempt to combine AltatecIds in same Cdb with different SystemIds: {ids}", ids);
            }
        }

        private static void _LogCombined(ImmutableArray<SystmOnePseudoNumber> combined)
        {
            // The two checks are independent, so one merge can log both messages, one for several
            // distinct pseudo numbers and one for two ids under one national code.
            if (combined.DistinctByField(x => x.PseudoNumber).Count() > 1)
            {
                Log.Information("SystmOne Pseudo Numbers not globally unique: {pseudoNumbers}", combined.ToCommaSeperated(x => x.DisplayName()));
            }
            if (combined.GroupBy(x => x.NationalCode).Any(grp => grp.Count() > 1))
            {
                var ids = combined.ToCommaSeperated(x => x.DisplayName());
                Log.Information("Attempt to combine SystmOneIds in same NaitonalCode with different PseudoNumbers: {ids}", ids);
            }
        }

        private static void _LogCombined(ImmutableArray<VisionId> combined)
        {
            // Logs only when two distinct VisionIds share a national code; ids under different
            // codes combine without a log entry.
            if (combined.GroupBy(x => x.NationalCode).Any(grp => grp.Count() > 1))
            {
                var ids = combined.ToCommaSeperated(x => x.DisplayName());
                Log.Information("Attempt to combine VisionIds in same NationalCode with different PatientIds: {ids}", ids);
            }
        }

        private sealed class PatientIdentityEqualityComparer : IEqualityComparer<PatientIdentity>
        {
            public bool Equals(PatientIdentity id1, PatientIdentity id2)
            {
                // The same instance, or two nulls, counts as equal before any ids are compared.
                if (id1 == id2) return true;
                if (id1 == null) return false;
                if (id2 == null) return false;

                // A derived identity never equals a base one, even when they share ids.
                if (id1.GetType() != id2.GetType()) return false;

                return id1.IdentifiesSamePatient(id2);
            }

            public int GetHashCode(PatientIdentity obj)
            {
                // We don't support this
                return 1;
            }
        }

        /// <summary>
        /// Holds the structural key that is set up in the constructor and filled on first read.
        /// </summary>
        private readonly System.Lazy<CollectionKey<IPatientIdentifer>> _structuralEquality;
    }
}
