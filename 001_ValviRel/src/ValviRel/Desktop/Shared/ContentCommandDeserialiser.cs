/*
 * Turns a ContentCommit's raw command blobs into typed ContentCommandData objects inside a
 * ContentCommitStructured. For each blob, ConvertCommitBlobToContentCommitStructured serialises
 * the blob back to JSON and reads its CommandType field as an integer. It matches that integer to
 * a ContentCommandType value, asks ContentCommandData.GetTypeFor for the concrete class, and
 * passes the JSON and that class to _DeserializeSafe. A blob whose type has no mapped class comes
 * out as null, as does one that doesn't parse, and both are dropped, so the result can hold fewer
 * commands than the commit.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using valviRel.Shared.Classes;
using Valvirel.Desktop.PublicDto;
using Valvirel.Library.Extensions;
using Newtonsoft.Json;
using Serilog;
using Serilog.Events;

namespace valviRel.Desktop.Shared
{
    public static class ContentCommandDeserialiser
    {
        // We don't expect that the set decision support data can be deserialised so don't log as an error in these cases to avoid false error flooding
        private static bool _IsExpectedMissingType(ContentCommandType enumType)
        {
            // Any other enum value that has no mapped class is logged at Error level by the
            // caller.
            return enumType == ContentCommandType.SetDecisionSupportData;
        }

        private static T _DeserializeSafe<T>(Type type, string stringObject)
            where T : class =>
            PerformSafe.Perform
            (
                () =>
                {
                    // TypeNameHandling.None stops the JSON from choosing its own .NET type, so
                    // only the type argument decides it. PreserveReferencesHandling.Objects
                    // resolves $id/$ref metadata to shared instances.
                    var settings = new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.None
                        , PreserveReferencesHandling = PreserveReferencesHandling.Objects
                    };
                    // The as-cast gives null both when the JSON yields null and when the object is
                    // not a T. Exceptions are handled by PerformSafe.Perform with the message and
                    // level below.
                    var typedObject = JsonConvert.DeserializeObject(stringObject, type, settings) as T;
                    if (typedObject == null)
                    {
                        Log.Error("Could not parse command to: " + type.Name);
                    }

                    return typedObject;
                }
                , "Error deserialising content commit"
                , LogEventLevel.Error
            );

        /// <summary>
        /// When commit.Commands has no value, the commands are an empty array, not null.
        /// </summary>
        public static ContentCommitStructured ConvertCommitBlobToContentCommitStructured(ContentCommit commit) =>
            new ContentCommitStructured
            (
                commit.Identity
                , commit.Commands.HasValue
                    ? commit.Commands.Value.Select
                        (
                            commitBlob =>
                            {
                                var json = commitBlob.SerializeSimple();
                                var enumType = commitBlob.EnumTypeFromObject
                                (
                                    str =>
                                    {
                                        // For example, a CommandType of "3" is parsed to 3, and
                                        // the first enum value whose int is 3 is picked. When no
                                        // value matches, GetValueOrDefault falls back to the
                                        // enum's zero value.
                                        var enumNumber = ParseObject.TryParseInt(str);
                                        return EnumExtensions.GetValues<ContentCommandType>()
                                            .FirstOrDefaultStruct(x => (int)x == enumNumber)
                                            .GetValueOrDefault();
                                    }
                                    , "CommandType"
                                );
                                var objectType = ContentCommandData.GetTypeFor(enumType);

                                if (objectType == null)
                                {
                                    Log.Write
                                    (
                                        _IsExpectedMissingType(enumType)
                                            ? LogEventLevel.Verbose
                                            : LogEventLevel.Error
                                        , "Could not deserialise content type: {enumType}",
                                        enumType
                                    );
                                    // This null is removed by FilterNotNullImmutableArray below.
                                    return null;
                                }

                                return _DeserializeSafe<ContentCommandData>(objectType, json);
                            }
                        )
                        .FilterNotNullImmutableArray()
                    : ImmutableArray<ContentCommandData>.Empty
            );
    }
}
