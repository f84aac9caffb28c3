/*
 * Reads the EntityMapping sheet into mapping records and builds a name lookup over them. Each row
 * after the header gives a type, name and one external system. Rows sharing a type and name
 * collapse into one record that lists every external system from those rows. The lookup keeps only
 * the first record for each name, so a name used under two types resolves to whichever record came
 * first.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;

namespace valviRel.ServiceLayer.Content {
    public partial class ContentExcelFileParser {
        private class EntityMapper {
            public EntityMapper(ImmutableArray<ContentEntityMappingData> maps) {
                // Grouping first keeps the dictionary keys unique; later records with the same
                // name are discarded.
                _map = maps
                    .GroupBy(x => x.EntityName)
                    .ToImmutableDictionaryOnKey(x => x.Key, x => x.First());
            }

            /// <summary>
            /// Returns null for an unknown name; the reason parser treats null as an unmapped
            /// header column.
            /// </summary>
            public ContentEntityMappingData TryGetFromString(string entityName) =>
                _map.TryGet(entityName, null);

            private readonly ImmutableDictionary<string, ContentEntityMappingData> _map;
        }

        private static ImmutableArray<ContentEntityMappingData> _LoadEntityMappingSheet(
            ImmutableArray<ImmutableArray<string>> rows) {
            // The entity id is the zero-based index, counted after the header, of the first row
            // with a given type and name; e.g. rows 0 and 2 both reading (User, "A") both get id
            // 0.
            var entityIdDic = new Dictionary<TupleEquatable<ContentEntityType, string>, int>();
            return rows
                .Skip(1)
                .Select((row, nx) => {
                    // Rows with an unrecognised or blank type become null and are dropped later,
                    // but they still use up an index, so ids can skip numbers.
                    var typeValue = _ToEntityType(row.IndexOrDefault(0));
                    if (typeValue == null) { return null; }

                    var entityName = row.IndexOrDefault(1);
                    var key = TupleEquatable.Create(typeValue.Value, entityName);
                    var entityId = entityIdDic.GetOrAdd(key, _ => {
                        return nx;
                    });

                    return new {
                        type = typeValue.Value,
                        entityId = entityId,
                        entityName = entityName,
                        externalSystemName = row.IndexOrDefault(3),
                        externalSystemId = row.IndexOrDefault(2),
                    };
                })
                .WhereNotNull()
                .GroupBy(x => new {x.type, x.entityId, x.entityName})
                .Select(grp => {
                    var externalSystems = grp
                        .Select(x => {
                            return new ContentMapExternalEntity(x.externalSystemId, x.externalSystemName);
                        })
                        .ToImmutableArray();
                    // The numeric id is passed on as a string.
                    return new ContentEntityMappingData(grp.Key.entityId.ToString(), grp.Key.type, grp.Key.entityName,
                        externalSystems);
                })
                .ToImmutableArray();
        }

        /// <summary>
        /// Matching is case-insensitive and ignores whitespace, so "Slot Type" maps to SlotType;
        /// null or unknown text gives null.
        /// </summary>
        private static ContentEntityType? _ToEntityType(string indexOrDefault) {
            switch (indexOrDefault?.ToLower().RemoveAllWhitespace()) {
                // Remove whitespace as part of migration from sprint 146->146 to allow backwards compat
                case "user": return ContentEntityType.User;
                case "role": return ContentEntityType.Role;
                case "slottype": return ContentEntityType.SlotType;
                case "other": return ContentEntityType.Other;
                default: return null;
            }
        }
    }
}
