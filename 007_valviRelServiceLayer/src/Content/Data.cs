/*
 * Builds a read-only query model over loaded reasons for calling. FromLoaded splits the items'
 * reasons into current and historic lists using a set of historic Ids. It also indexes every item
 * by its reason Id, once for search ranks and once for the item itself. Callers read the two lists
 * directly and reach the private maps only through GetSearchRanks and GetQueryModel. The remaining
 * classes are immutable holders for the section and entity data that each item carries.
 */
using System;
using System.Linq;
using Valvirel.Desktop.PublicDto;
using valviRel.ServiceLayer.Entities;
using System.Collections.Immutable;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Content
{
    public class ContentQueryModel
    {
        private readonly ImmutableDictionary<string, ImmutableArray<SearchRank>> _searchMap;
        private readonly ImmutableDictionary<string, ContentQueryItem> _queryItemMap;
        
        public static ContentQueryModel FromLoaded(
            ContentModel contentModel,
            ImmutableArray<ContentQueryItem> items,
            ImmutableArray<ContentEntityMappingData> maps,
            ImmutableHashSet<string> historicVersionIds)
        {
            // When historicVersionIds is null the predicate passes every reason. Otherwise it
            // rejects reasons whose Id is in the set, and those rejected reasons become
            // HistoricVersions.
            var filteredRfc = items.Select(x => x.Reason).ToFiltered(r => historicVersionIds is null || !historicVersionIds.Contains(r.Id));

            var reasons = filteredRfc.Included;
            var historicVersions = filteredRfc.Excluded;

            // Both maps are built from all items, historic ones included, so ranks and query items
            // can still be looked up for a historic reason's Id.
            var searchMap = items.ToImmutableDictionaryOnKey(data => data.Reason.Id, ContentStateManagerHelper.BuildSearchRanks);
            var queryItemMap = items.ToImmutableDictionaryOnKey(x => x.Reason.Id, x => x);

            return new ContentQueryModel(contentModel, reasons, maps, searchMap, queryItemMap, historicVersions);
        }


        /// <summary>
        /// Private, so instances come only from FromLoaded or the shared Empty instance.
        /// </summary>
        private ContentQueryModel(
            ContentModel contentModel,
            ImmutableArray<ReasonForCalling> allReasonsForCalling,
            ImmutableArray<ContentEntityMappingData> entityMaps,
            ImmutableDictionary<string, ImmutableArray<SearchRank>> searchMap,
            ImmutableDictionary<string, ContentQueryItem> queryItemMap,
            ImmutableArray<ReasonForCalling> historicVersions)
        {
            ContentModel = contentModel;
            AllReasonsForCalling = allReasonsForCalling;
            EntityMaps = entityMaps;
            _searchMap = searchMap;
            _queryItemMap = queryItemMap;
            HistoricVersions = historicVersions;
        }
        
        public ContentModel ContentModel { get; }
        public ImmutableArray<ReasonForCalling> AllReasonsForCalling { get; }
        public ImmutableArray<ContentEntityMappingData> EntityMaps { get; }

        /// <summary>
        /// A null reason and an Id missing from the map both yield an empty array, so callers can
        /// always enumerate the result.
        /// </summary>
        public ImmutableArray<SearchRank> GetSearchRanks(ReasonForCalling? reason)
        {
            return reason != null
                ? _searchMap.TryGetStruct(reason.Id) ?? ImmutableArray<SearchRank>.Empty
                : ImmutableArray<SearchRank>.Empty;
        }
        public ContentQueryItem? GetQueryModel(string reasonId)
        {
           return _queryItemMap.TryGet(reasonId);
        }
        public ImmutableArray<ReasonForCalling> HistoricVersions { get; }
        /// <summary>
        /// A shared instance whose collections and content model are all empty. Both lookup methods
        /// work on it without special handling.
        /// </summary>
        public static ContentQueryModel Empty { get; } = new ContentQueryModel(
            ContentModel.Empty,
            ImmutableArray<ReasonForCalling>.Empty,
            ImmutableArray<ContentEntityMappingData>.Empty,
            ImmutableDictionary<string, ImmutableArray<SearchRank>>.Empty,
            ImmutableDictionary<string, ContentQueryItem>.Empty,
            ImmutableArray<ReasonForCalling>.Empty
        );
    }

    public class SearchRank
    {
        public static SearchRank Create(
            string text,
            int rank
        ) {
            // Normalizing the text means ranks compare regardless of case and surrounding
            // whitespace. For example, "  Chest Pain " is stored as "chest pain". ToLower uses the
            // current culture.
            return new SearchRank(text.Trim().ToLower(), rank);
        }

        private SearchRank(
            string text,
            int rank
        ) {
            this.Text = text;
            this.Rank = rank;
        }

        public string Text { get; }
        public int Rank { get; }
    }

    /// <summary>
    /// One loaded entry, holding a reason, its alternative search terms and its sections.
    /// FromLoaded keys it by Reason.Id.
    /// </summary>
    public class ContentQueryItem
    {
        public ContentQueryItem(ImmutableArray<string> alternativeTerms, ReasonForCalling reason, ContentQuerySectionSet sectionSet)
        {
            AlternativeTerms = alternativeTerms;
            Reason = reason;
            SectionSet = sectionSet;
        }

        public ImmutableArray<string> AlternativeTerms { get; }
        public ReasonForCalling Reason { get; }
        public ContentQuerySectionSet SectionSet { get; }
    }
    public class ContentQuerySectionSet
    {
        public ContentQuerySectionSet(ImmutableArray<ReasonSectionInfo> sections, ImmutableArray<ContentDataMap> dataMaps)
        {
            Sections = sections;
            DataMaps = dataMaps;
        }

        public ImmutableArray<ReasonSectionInfo> Sections { get; }
        public ImmutableArray<ContentDataMap> DataMaps { get; }

        /// <summary>
        /// A shared set with no sections and no data maps.
        /// </summary>
        public static ContentQuerySectionSet Empty { get; } = new ContentQuerySectionSet(ImmutableArray<ReasonSectionInfo>.Empty, ImmutableArray<ContentDataMap>.Empty);

    }
    /// <summary>
    /// Pairs an entity's data with the mapping record that applies to it.
    /// </summary>
    public class ContentDataMap
    {
        public ContentDataMap(ContentEntityData data, ContentEntityMappingData map)
        {
            Data = data;
            Map = map;
        }

        public ContentEntityData Data { get; }
        public ContentEntityMappingData Map { get; }
    }
}
