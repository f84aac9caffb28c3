/*
 * Builds the searchable query model from a loaded content model. Entity mappings are first merged
 * by id, type and name. Each entry then gets non-blank search terms, a section set built through
 * ContentEntityInfoMapper, and a ReasonForCalling. Entries sharing the same reason text are
 * reduced to the first one, and the duplicates are logged as an error. Hyperlinks in the sections
 * open through the system-calls dependency, but only for absolute http or https addresses.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using valviRel.ServiceLayer.Entities;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using Serilog;
using ReasonForCalling = valviRel.ServiceLayer.Entities.ReasonForCalling;

namespace valviRel.ServiceLayer.Content
{
    public class ContentModelConverter : IContentModelConverter
    {
        private readonly ISystemCalls _systemCalls;
        public ContentModelConverter(ISystemCalls systemCalls)
        {
            _systemCalls = systemCalls;
        }

        /// <summary>
        /// A null model yields ContentQueryModel.Empty. The returned model receives the merged
        /// mappings, not the raw ones.
        /// </summary>
        public ContentQueryModel CreateQueryModel(ContentModel? contentModel, ImmutableHashSet<string> historicVersionIds)
        {
            if (contentModel is null)
            {
                return ContentQueryModel.Empty;
            }
            // entityMaps feeds the final model, while entityMaps2 indexes the same data by id for
            // per-entry lookups.
            var entityMaps = CreateEntityMaps(contentModel.EntityMappings.FilterNotNullImmutableArray());
            var entityMaps2 = new ContentEntityMappings(entityMaps);
            var entries = contentModel.Entries
                .WhereNotNull()
                .Select(dto =>
                {
                    var searchTerms = dto.SearchTerms.WhereNot(a => a.IsNullEmptyOrWhiteSpace()).ToImmutableArray();
                    var reasonSectionSet = CreateReasonInfoSet(dto.EntityDetails, entityMaps2);
                    var entityPair = CreateReasonSetPair(dto.Id, dto.Title ?? string.Empty, dto.IsVisible, searchTerms, reasonSectionSet);
                    return new ContentQueryItem(searchTerms, entityPair.Entity, entityPair.SectionSet);
                })
                .FilterNotNullImmutableArray()
                .GroupBy(x => x.Reason.Reason)
                .Select(x => new { key =  x.Key, items = x.ToImmutableArray() })
                .ToImmutableArray();
            
            // A reason appearing in several entries is logged once, and only the first entry in
            // input order is kept.
            var duplicateReasons = entries.Where(x => x.items.Length > 1).Select(x => x.key).ToImmutableArray();
            if (duplicateReasons.Any())
            {
                Log.Error("Duplicate reasons:\n" + duplicateReasons.ToJoinedWithNewline());    
            }
            
            var entries2 = entries
                .Select(x => x.items[0])
                .ToImmutableArray();
            return ContentQueryModel.FromLoaded(contentModel, entries2, entityMaps, historicVersionIds);
        }

        /// <summary>
        /// Mappings with equal id, type and name become one entry whose external entities are
        /// concatenated. Two inputs for id "A" with one external each give a single "A" with two
        /// externals. The type is cast to ContentEntityType.
        /// </summary>
        private static ImmutableArray<ContentEntityMappingData> CreateEntityMaps(ImmutableArray<ContentEntityMappingData> web)
        {
            return web
                .GroupBy(x => (x.EntityId, x.EntityType, x.EntityName))
                .Select(grp =>
                {
                    var external = grp
                        .SelectMany(x => x.ExternalEntities)
                        .Select(x => new ContentMapExternalEntity(x.ExternalSystemId, x.ExternalSystemName))
                        .ToImmutableArray();
                    return new ContentEntityMappingData(
                        grp.Key.EntityId,
                        grp.Key.EntityType.CastEnumDirect<ContentEntityType>(),
                        grp.Key.EntityName,
                        external);
                })
                .ToImmutableArray();
        }

        /// <summary>
        /// Carries the built ReasonForCalling together with its section set, so the query item
        /// receives both.
        /// </summary>
        private class ReasonSetPair
        {
            public ReasonSetPair(ReasonForCalling entity, ContentQuerySectionSet sectionSet)
            {
                Entity = entity;
                SectionSet = sectionSet;
            }

            public ReasonForCalling Entity { get; }
            public ContentQuerySectionSet SectionSet { get; }
        }

        private ReasonSetPair CreateReasonSetPair
        (
            string id,
            string reason,
            bool isVisible,
            ImmutableArray<string> searchTerms,
            ContentQuerySectionSet sectionSet
        )
        {
            // The entry title serves as both description and reason. Entries from the content
            // model are marked as not user-created.
            var entity = new ReasonForCalling
            (
                id: id,
                isVisible: isVisible,
                description: reason,
                reason: reason,
                searchTerms: searchTerms,
                sections: sectionSet.Sections,
                isUserCreated: false
            );
            return new ReasonSetPair(entity, sectionSet);
        }

        /// <summary>
        /// Entity details whose id has no mapping are dropped. An id with several mappings, for
        /// example differing type or name, yields one ContentDataMap per mapping. Null details
        /// yield an empty set.
        /// </summary>
        private ContentQuerySectionSet CreateReasonInfoSet(ContentEntityDetails? entityDetails, ContentEntityMappings mapping)
        {
            if (entityDetails is null)
            {
                return ContentQuerySectionSet.Empty;
            }
            var comments = entityDetails.Details;
            var entityInfos = entityDetails.Entities
                .WhereNotNull()
                .Select(x => (data: x, maps: mapping.TryGet(x.EntityId)))
                .Where(x => x.maps is not null)
                .SelectMany(pair => pair.maps!.Value.Select(map => new ContentDataMap(pair.data, map)))
                .ToImmutableArray();
            return ContentEntityInfoMapper.MapReasonInfoSet(comments, entityInfos, OpenContentUrl);
        }

        /// <summary>
        /// Relative addresses fail the absolute-URI check, and schemes other than http or https
        /// (such as mailto) are rejected. Both cases are only logged as a warning.
        /// </summary>
        private void OpenContentUrl(string url)
        {
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                _systemCalls.StartProcessSafe("Error opening content url", uri.AbsoluteUri);
            }
            else
            {
                Log.Warning("Content url is not a web address and was not opened: {Url}", url);
            }
        }

        /// <summary>
        /// Indexes merged mappings by entity id. TryGet returns null for an unknown id, which
        /// CreateReasonInfoSet filters out.
        /// </summary>
        private class ContentEntityMappings
        {
            private readonly ImmutableDictionary<string, ImmutableArray<ContentEntityMappingData>> _map;
            public ContentEntityMappings(ImmutableArray<ContentEntityMappingData> mappings)
            {
                _map = mappings.GroupByArrayToImmutableDictionary(x => x.EntityId);
            }

            public ImmutableArray<ContentEntityMappingData>? TryGet(string id)
            {
                return _map.TryGetStruct<string, ImmutableArray<ContentEntityMappingData>>(id);
            }
        }
    }
}
