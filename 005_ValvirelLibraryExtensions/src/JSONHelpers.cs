/*
 * Wraps System.Text.Json with preset option sets for deserialising strings and HTTP bodies,
 * serialising objects, comparing objects by their serialised text, and cloning. Each public method
 * chooses an options object, either a static field shared by every call or one built for that
 * call, and funnels into the private _Serialize and _Deserialize pair. The "Safe" variants go
 * through _DeserializeSafe or _GetBodyFromContentSafe, which catch exceptions, log through
 * Serilog's static Log and return a default instead of throwing. The shared static options must
 * not be changed once the serializer has used them, because System.Text.Json rejects changes to
 * options already in use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Serilog;
using Serilog.Events;

namespace Valvirel.Library.Extensions
{
    public static class JSONHelpers
    {
        /// <summary>
        /// Helper function to retrieve the type name from a JSON blob, to deserialise union types.
        /// </summary>
        /// <param name="jsonBlob"></param>
        /// <param name="fnGetEnum"></param>
        /// <param name="typeFieldName"></param>
        /// <typeparam name="TEnum"></typeparam>
        /// <returns></returns>
        /// <exception cref="ArgumentException"></exception>
        public static TEnum EnumTypeFromObject<TEnum>(this object jsonBlob, Func<string, TEnum> fnGetEnum, string typeFieldName)
            where TEnum : struct, IConvertible
        {
            // Unboxing requires jsonBlob to be a boxed JsonElement; GetProperty matches the name
            // case-sensitively and throws if it is missing, and ToString gives the bare text of a
            // string value, so {"kind":"Circle"} with typeFieldName "kind" passes "Circle" to
            // fnGetEnum.
            var element = (JsonElement)jsonBlob;
            var type = element.GetProperty(typeFieldName).ToString();
            return fnGetEnum.Invoke(type);
        }
        
        /// <summary>
        /// Default for GetBodySafe and GetBody; Preserve makes $id and $ref metadata in the body
        /// resolve to shared instances.
        /// </summary>
        private static readonly JsonSerializerOptions WithIgnoreCaseAndPreserveReferences = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true, ReferenceHandler = ReferenceHandler.Preserve
        };

        private static readonly JsonSerializerOptions WithoutIgnoreCaseAndPreserveReferences = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = false, ReferenceHandler = ReferenceHandler.Preserve
        };

        /// <summary>
        /// Used by SerializeWithReferences: indented output where shared or cyclic references are
        /// written as $id and $ref instead of repeated objects.
        /// </summary>
        private static readonly JsonSerializerOptions WithWriteIndentedAndPreserveReferences = new JsonSerializerOptions
        {
            WriteIndented = true, ReferenceHandler = ReferenceHandler.Preserve
        };

        /// <summary>
        /// Used by SerializeSimpleIndent; otherwise default naming and null handling.
        /// </summary>
        private static readonly JsonSerializerOptions WithWriteIndented = new JsonSerializerOptions
        {
            WriteIndented = true
        };

        /// <summary>
        /// Used by SerializeIgnoreNulls: properties holding null are left out of the output.
        /// </summary>
        private static readonly JsonSerializerOptions WithWriteIndentedAndIgnoreNullValues = new JsonSerializerOptions
        {
            WriteIndented = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        /// <summary>
        /// Used by SerializeCamelCasePropertyNames, which therefore also drops null properties,
        /// e.g. FirstName = null is omitted and LastName becomes "lastName".
        /// </summary>
        private static readonly JsonSerializerOptions WithCamelCase = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
        };

        /// <summary>
        /// Enums are written by name instead of number and property names are camel-cased; used by
        /// SerializeCamelCaseAndStringEnums.
        /// </summary>
        private static JsonSerializerOptions WithCamelCaseAndStringEnums = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            Converters =
            {
                new JsonStringEnumConverter()
            }
        };

        /// <summary>
        /// Lets DeserializeIgnoreCaseAndStringEnums read enum values given as names as well as
        /// property names in any case.
        /// </summary>
        private static JsonSerializerOptions WithIgnoreCaseAndStringEnums = new JsonSerializerOptions
        {
            PropertyNameCaseInsensitive = true,
            Converters =
            {
                new JsonStringEnumConverter()
            }
        };

        /// <summary>
        /// Public fields are bound as well as properties; used by DeserializeIncludeFields together
        /// with case-insensitive names and reference metadata.
        /// </summary>
        private static JsonSerializerOptions WithIncludeFields = new JsonSerializerOptions()
        {
            IncludeFields = true, PropertyNameCaseInsensitive = true, ReferenceHandler = ReferenceHandler.Preserve
        };
        
        /// <summary>
        /// Builds fresh options for every call: case-insensitive names with reference metadata, and
        /// it throws on malformed JSON instead of returning a default.
        /// </summary>
        public static T Deserialize<T>(string jsonData) => _Deserialize<T>(jsonData, ignoreCase: true);

        public static T DeserializeIncludeFields<T>(string jsonData) => _Deserialize<T>(jsonData, WithIncludeFields);

        public static T DeserializeIgnoreCaseAndStringEnums<T>(this string jsonData) =>
            _Deserialize<T>(jsonData, WithIgnoreCaseAndStringEnums);

        /// <summary>
        /// Property names must match exactly, so "name" in the JSON does not fill a property
        /// declared as Name.
        /// </summary>
        public static T DeserializeStrictCase<T>(string jsonData) =>
            _Deserialize<T>(jsonData, ignoreCase: false);

        public static T DeserializeSafeWithDefault<T>(string jsonData, string message, T defaultValue,
            bool shouldLogJson = true) where T : class
        {
            // No space separates message from "Data"; the {data} placeholder is filled by the
            // error text that _DeserializeSafe passes as the lambda's second argument.
            string errorTemplate = message + "Data {data}";
            return _DeserializeSafe(jsonData, (e, _) => Log.Error(e, errorTemplate, _), defaultValue, null, shouldLogJson);
        }

        /// <summary>
        /// Unlike Deserialize, names are case-sensitive unless ignoreCase is set; for a value-type
        /// T the default is returned only for blank input or when deserialisation throws, since the
        /// result is never null.
        /// </summary>
        public static T DeserializeSafe<T>(this string jsonData, string message, T defaultValue = default, bool shouldLogJson = true, bool ignoreCase = false, bool stringEnums = false)
        {
            string errorTemplate = message + " Data {data}";
            return _DeserializeSafe(jsonData, (e, _) => Log.Error(e, errorTemplate, _), defaultValue, null, shouldLogJson, ignoreCase, stringEnums);
        }

        /// <summary>
        /// For a non-nullable struct, JSON "null" cannot be read and goes through the exception
        /// path, so it is logged and defaultValue is returned.
        /// </summary>
        public static T DeserializeSafeStruct<T>(string jsonData, string message, T defaultValue, bool shouldLogJson = true)
            where T : struct
        {
            string errorTemplate = message + " Data {data}";
            return _DeserializeSafe(jsonData, (e, _) => Log.Error(e, errorTemplate, _), defaultValue, null, shouldLogJson);
        }
        
        /// <summary>
        /// With the nullable overload, JSON "null" deserialises to null and is then replaced by
        /// defaultValue without logging.
        /// </summary>
        public static T? DeserializeSafeStruct<T>(string jsonData, string message, T? defaultValue = default,
            bool shouldLogJson = true)
            where T : struct
        {
            string errorTemplate = message + " Data {data}";
            return _DeserializeSafe(jsonData, (e, _) => Log.Error(e, errorTemplate, _), defaultValue, null, shouldLogJson);
        }

        public static T DeserializeSafeIgnoreCase<T>(string jsonData, string message, T defaultValue,
            bool shouldLogJson = true)
        {
            // Same as DeserializeSafe with ignoreCase true, but as a non-extension method and
            // without the string-enum option.
            string errorTemplate = message + " Data {data}";
            return _DeserializeSafe(jsonData, (e, _) => Log.Error(e, errorTemplate, _), defaultValue, null, shouldLogJson, ignoreCase: true);
        }

        /// <summary>
        /// Replaces any existing request content with the default-options serialisation of body.
        /// </summary>
        public static void SetSimpleJsonContent<TReq>(this HttpRequestMessage request, TReq body)
            => request.Content = SerializeSimpleToRequestContent(body);

        /// <summary>
        /// Uses SerializeSimple, so the runtime type's public properties are written with default
        /// naming and sent as UTF-8 with media type application/json.
        /// </summary>
        public static StringContent SerializeSimpleToRequestContent<TReq>(TReq item)
            => new StringContent(SerializeSimple(item), Encoding.UTF8, "application/json");

        /// <summary>
        /// A null options argument falls back to case-insensitive names with reference metadata;
        /// failures are logged and turned into default(T) by _GetBodyFromContentSafe.
        /// </summary>
        public static Task<T> GetBodySafe<T>(this HttpResponseMessage response, JsonSerializerOptions options = null)
            => _GetBodyFromContentSafe<T>(response.Content, options ?? WithIgnoreCaseAndPreserveReferences);

        public static Task<T> GetBodySafe<T>(HttpRequestMessage requestMessage, JsonSerializerOptions options = null)
            => _GetBodyFromContentSafe<T>(requestMessage.Content, options ?? WithIgnoreCaseAndPreserveReferences);

        /// <summary>
        /// Unlike GetBodySafe, any read or JSON error propagates to the caller.
        /// </summary>
        public static Task<T> GetBody<T>(HttpResponseMessage response)
            => _GetBodyFromContent<T>(response.Content, WithIgnoreCaseAndPreserveReferences);

        public static Task<T> GetBody<T>(HttpRequestMessage requestMessage)
            => _GetBodyFromContent<T>(requestMessage.Content, WithIgnoreCaseAndPreserveReferences);

        /// <summary>
        /// Attempts to to see whether the error is due to a json deserialisation problem - in this case only the class given by the Type.
        /// If that is not the case then it as far as possible logs information about the deserialisation problem.
        /// (there seem to be errors which happen before the content is available which only materialises on a second retry).
        /// </summary>
        /// <param name="content"></param>
        /// <param name="options"></param>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        private static async Task<T> _GetBodyFromContentSafe<T>(HttpContent content, JsonSerializerOptions options)
        {
            try
            {
                // The first attempt deserialises straight from the content stream; if that works
                // the fallback below never runs.
                var bodyFromContent = await _GetBodyFromContent<T>(content, options);
                return bodyFromContent;
            }
            catch (Exception exOuter)
            {
                try
                {
                    // Fallback: reread the body as text and deserialise it with the same options;
                    // anything thrown here lands in the inner catch.
                    var stringFromContent = await content.ReadAsStringAsync();
                    // An empty body ends at a warning and default(T), which is null for reference
                    // types and the zero value for structs.
                    if (string.IsNullOrEmpty(stringFromContent))
                    {
                        Log.Warning(exOuter, "JSON GetContentFromBody fallback - empty string. Type: " + typeof(T).FullName);
                        return default(T);
                    }

                    var deserialised = _Deserialize<T>(stringFromContent, options);
                    // A null result, such as a body of "null", skips this return and drops through
                    // to the error log below.
                    if (deserialised != null)
                    {
                        // If the first failure was a FileNotFoundException or FileLoadException,
                        // the successful fallback is logged at Information; any other first
                        // failure is logged at Warning.
                        LogEventLevel logLevel = IsFileLoadingException<T>(exOuter) ? LogEventLevel.Information : LogEventLevel.Warning;
                        Log.Write(logLevel, exOuter,
                            "JSON GetContentFromBody fallback - could deserialize DTO from content ReadAsString. Type: " +
                            typeof(T).FullName);
                        return deserialised;
                    }
                }
                catch (Exception inner)
                {
                    // Eat this; there is no helpful diagnostic information if we have failed to get the content from ReadAsStringAsync()
                    Log.Information(inner,
                        "JSON GetContentFromBody fallback - dropping through to existing exception. Type: " +
                        typeof(T).FullName);
                }
                // Reached when the fallback threw or produced null; the original exception is
                // logged at Error and the caller gets default(T).
                Log.Error(exOuter, $"Json Exception attempting to GetBody for type: {typeof(T)}");
                return default(T);
            }
        }

        private static Task<T> _GetBodyFromContent<T>(HttpContent content, JsonSerializerOptions options)
        {
            // ReadFromJsonAsync from System.Net.Http.Json decodes using the content's charset and
            // throws on invalid JSON or a failed read.
            return content.ReadFromJsonAsync<T>(options);
        }

        public static string SerializeWithReferences<T>(T data, bool indent = true)
        {
            // Output is indented and carries $id and $ref metadata, so a graph with shared or
            // cyclic references can be written without throwing.
            return _Serialize(data, WithWriteIndentedAndPreserveReferences, true);
        }

        /// <summary>
        /// Default options: declared property names, nulls written, no indentation, and the runtime
        /// type's properties included.
        /// </summary>
        public static string SerializeSimple<T>(this T item)
            => _Serialize(item);

        /// <summary>
        /// Builds new options on each call so that public fields are written along with properties.
        /// </summary>
        public static string SerializeSimpleIncludeFields<T>(T item)
            => _Serialize(item, new JsonSerializerOptions {IncludeFields = true});

        /// <summary>
        /// Any serialisation exception, such as a cycle or an unsupported type, gives false with
        /// json set to null instead of propagating.
        /// </summary>
        public static bool TrySerialize<T>(T item, out string json)
        {
            try
            {
                json = _Serialize(item);
                return true;
            }
            catch (Exception _)
            {
                json = null;
                return false;
            }
        }

        /// <summary>
        /// On success the caller owns the JsonDocument and must dispose it; any parse failure,
        /// including a null string, gives false and a null document.
        /// </summary>
        public static bool TryParseJsonDocument(string json, out JsonDocument document)
        {
            try
            {
                document = JsonDocument.Parse(json);
                return true;
            }
            catch (Exception _)
            {
                document = null;
                return false;
            }
        }

        public static string SerializeWithOptions<T>(this T item, JsonSerializerOptions options)
            => _Serialize(item, options);

        /// <summary>
        /// Camel-cased names and null properties omitted, without indentation.
        /// </summary>
        public static string SerializeCamelCasePropertyNames<T>(T item)
            => _Serialize(item, WithCamelCase);

        /// <summary>
        /// Camel-cased names with enums as strings; nulls are still written.
        /// </summary>
        public static string SerializeCamelCaseAndStringEnums<T>(this T item)
            => _Serialize(item, WithCamelCaseAndStringEnums);

        public static string SerializeSimpleIndent<T>(this T item)
            => _Serialize(item, WithWriteIndented);

        public static string SerializeIgnoreNulls<T>(T item)
            => _Serialize(item, WithWriteIndentedAndIgnoreNullValues);

        /// <summary>
        /// Default options ignore public fields, so two structs that hold data only in fields both
        /// serialise to {} and compare equal; SerializeIncludeFieldsAreSameStruct covers that case.
        /// </summary>
        public static bool SerializeAreSameStruct<T>(T item1, T item2) where T : struct
            => _Serialize(item1) == _Serialize(item2);

        public static bool SerializeIncludeFieldsAreSameStruct<T>(T item1, T item2) where T : struct
        {
            // Built per call so field values take part in the comparison.
            var options = new JsonSerializerOptions() {IncludeFields = true};
            return _Serialize(item1, options) == _Serialize(item2, options);
        }

        public static bool SerializeAreSame<T>(this T item1, T item2) where T : class
        {
            // Two nulls count as the same and one null against a non-null as different, without
            // serialising.
            if (item1 == null || item2 == null)
            {
                return ReferenceEquals(item1, item2);
            }

            // Equality is by text, so the objects must serialise their properties in the same
            // order with identical values; different runtime types with the same properties also
            // compare equal.
            return _Serialize(item1) == _Serialize(item2);
        }

        /// <summary>
        /// <para>Compares sequences of object by checking whether their serialized values are the same.</para>
        /// <para>Note: will return false for any differences in property values, array element order, and anything similar.</para>
        /// </summary>
        /// <param name="item1">First sequence to compare.</param>
        /// <param name="item2">Second sequence to compare.</param>
        /// <typeparam name="T"></typeparam>
        /// <returns>True if the two sequences have the same serialized values for all properties. Otherwise, returns false.</returns>
        public static bool SequenceSerializeAreSame<T>(IEnumerable<T> item1, IEnumerable<T> item2) where T : class
        {
            // Null sequences are handled like single items: both null is true, one null is false.
            if (item1 == null || item2 == null)
                return ReferenceEquals(item1, item2);
            // Each pair of elements is compared by its default serialised text through
            // SequenceEqualsByFunction.
            return item1.SequenceEqualsByFunction(item2, (a, b) => _Serialize(a) == _Serialize(b));
        }

        /// <summary>
        /// Clones an object by serializing and deserializing it.
        /// NOTE: This is a destructive copy i.e. it erases anything not serializable.
        /// </summary>
        /// <param name="dto">Object to clone</param>
        /// <typeparam name="T">The <see cref="Type"/> of the object</typeparam>
        /// <returns>A destructive copy of the object</returns>
        public static T Clone<T>(T dto)
        {
            // Serialises the runtime type but deserialises as T with case-sensitive names, so
            // properties that exist only on a derived type are lost, and a cyclic graph throws
            // because no reference handling is used here.
            var json = _Serialize(dto);
            return _Deserialize<T>(json, false);
        }

        /// <summary>
        /// bind is never invoked; it lets T be inferred from a lambda, such as one returning an
        /// anonymous object, and the JSON is read with default options, so names are
        /// case-sensitive.
        /// </summary>
        public static T DeserializeAnonymousType<T>(string value, Func<T> bind) => _DeserializeAnonymousType<T>(value);

        public static T DeserializeAnonymousTypeSafe<T>(string value, Func<T> bind, T defaultValue, string message)
        {
            return PerformSafe.PerformWithDefault(() => _DeserializeAnonymousType<T>(value), defaultValue, message, LogEventLevel.Error);
        }

        // ReSharper disable once UnusedParameter.Local
        private static T _DeserializeAnonymousType<T>(string value) => JsonSerializer.Deserialize<T>(value);

        /// <summary>
        /// With serialiseDerived true, which every caller here uses, the object overload serialises
        /// the runtime type: a T of Animal holding a Dog writes Dog's properties too; null settings
        /// mean library defaults.
        /// </summary>
        private static string _Serialize<T>(T data, JsonSerializerOptions settings = null, bool serialiseDerived = true)
        {
            if (!serialiseDerived)
            {
                return JsonSerializer.Serialize(data, settings);
            }
            return JsonSerializer.Serialize<object>(data, settings);
        }

        private static T _DeserializeSafe<T>(string jsonData, Action<Exception, string> onException, T defaultValue, string message, bool shouldLogJson, bool ignoreCase = false, bool stringEnums = false)
        {
            // Input accepted by IsNullEmptyOrWhiteSpace returns defaultValue at once, without
            // calling onException.
            if (jsonData.IsNullEmptyOrWhiteSpace())
                return defaultValue;

            try
            {
                var value = _Deserialize<T>(jsonData, ignoreCase, stringEnums);
                // A JSON literal null yields null, which is replaced by defaultValue.
                return value ?? defaultValue;
            }
            catch (Exception e)
            {
                // When shouldLogJson is false the raw JSON is kept out of the message handed to
                // onException.
                var logJsonData = shouldLogJson ? jsonData : "This call does not log Json";
                // Every public caller in this class passes a null message, so the Additional
                // section ends up empty.
                var errorMessage = "Exception deserialising data.\n"
                                                                   + $"Type:\n{typeof(T)}\n"
                                                                   + $"JSON:\n{logJsonData}\n"
                                                                   + $"Additional:\n{message}";
                onException(e, errorMessage);
                return defaultValue;
            }
        }

        private static T _Deserialize<T>(string jsonData, bool ignoreCase, bool stringEnums = false)
        {
            // Built fresh on each call, so adding the enum converter never alters options that are
            // shared.
            var options = new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = ignoreCase,
                ReferenceHandler = ReferenceHandler.Preserve
            };
            if (stringEnums)
                options.Converters.Add(new JsonStringEnumConverter());
            return _Deserialize<T>(jsonData, options);
        }

        private static T _Deserialize<T>(string jsonData, JsonSerializerOptions options)
        {
            return JsonSerializer.Deserialize<T>(jsonData, options);
        }
    
        internal static bool IsFileLoadingException<T>(Exception ex)
        {
            // Only the exception's type is checked; T plays no part.
            return ex is System.IO.FileNotFoundException || ex is System.IO.FileLoadException;
        }
    }
}
