/*
 * Gives the same helper shape as JSONHelpers but on Newtonsoft.Json, where
 * JsonConvert.DeserializeObject matches property names case-insensitively. Public methods build
 * their JsonSerializerSettings on each call and route through the private _Serialize, which wraps
 * JsonConvert.SerializeObject, and _Deserialize, which reads reference metadata but ignores $type.
 * The Safe variants catch deserialisation exceptions, log them through Serilog's static Log, and
 * return a supplied default. The HTTP helpers read the whole body as text first, then pass it to
 * _DeserializeSafe with Actions.Empty as the exception handler. No state is shared between calls.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using Serilog;
using Serilog.Events;

namespace Valvirel.Library.Extensions
{
    public static class LegacyJSONHelpers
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
        public static TEnum EnumTypeFromObject<TEnum>(object jsonBlob, Func<string, TEnum> fnGetEnum,
            string typeFieldName = "type")
            where TEnum : struct, IConvertible
        {
            // The blob must be a JObject; GetValue matches the name exactly and returns null when
            // the field is missing, so the ToString call then throws NullReferenceException.
            string type = ((JObject) jsonBlob).GetValue(typeFieldName).ToString();
            return fnGetEnum.Invoke(type);
        }

        /// <summary>
        /// Newtonsoft matches names case-insensitively by default, so this behaves like
        /// JSONHelpers.Deserialize without needing a flag.
        /// </summary>
        public static T Deserialize<T>(string jsonData) => _Deserialize<T>(jsonData);

        public static T DeserializeSafeWithDefault<T>(string jsonData, string message, T defaultValue,
            bool shouldLogJson = true) where T : class
        {
            // As in the other Safe methods, message becomes part of the Serilog template, and the
            // error text from _DeserializeSafe fills {data}.
            string errorTemplate = message + "Data {data}";
            return _DeserializeSafe(jsonData, (e, _) => Log.Error(e, errorTemplate, _), defaultValue, null,
                shouldLogJson);
        }

        /// <summary>
        /// Restricted to reference types so null can be the default; a JSON literal null also ends
        /// as defaultValue.
        /// </summary>
        public static T DeserializeSafe<T>(string jsonData, string message, T defaultValue = null,
            bool shouldLogJson = true) where T : class
        {
            string errorTemplate = message + " Data {data}";
            return _DeserializeSafe(jsonData, (e, _) => Log.Error(e, errorTemplate, _), defaultValue, null,
                shouldLogJson);
        }

        /// <summary>
        /// For a non-nullable struct, JSON null raises an exception inside DeserializeObject and is
        /// logged before defaultValue is returned.
        /// </summary>
        public static T DeserializeStructSafeWithDefault<T>(string jsonData, string message, T defaultValue,
            bool shouldLogJson = true)
            where T : struct
        {
            string errorTemplate = message + " Data {data}";
            return _DeserializeSafe(jsonData, (e, _) => Log.Error(e, errorTemplate, _), defaultValue, null,
                shouldLogJson);
        }

        public static T? DeserializeNullableStructSafe<T>(string jsonData, string message, T? defaultValue = default,
            bool shouldLogJson = true)
            where T : struct
        {
            var errorTemplate = message + " Data {data}";
            return _DeserializeSafe(jsonData, (e, _) => Log.Error(e, errorTemplate, _), defaultValue, null,
                shouldLogJson);
        }

        /// <summary>
        /// A missing response, missing content or a body that IsNullOrEmpty gives null;
        /// deserialisation failures go to Actions.Empty instead of Log.Error, while exceptions from
        /// reading the body are not caught.
        /// </summary>
        public static async Task<T> GetBodySafe<T>(HttpResponseMessage response, bool shouldLogJson = true) where T : class
        {
            var json = await _GetBodyStringSafe(response);
            if (json.IsNullOrEmpty()) return null;
            return
                _DeserializeSafe<T>(json, Actions.Empty<Exception, string>, null, "GetBodySafe", shouldLogJson);
        }

        public static async Task<T> GetBodySafe<T>(HttpRequestMessage requestMessage, bool shouldLogJson = true)
            where T : class
        {
            var json = await _GetBodyStringSafe(requestMessage);
            if (json.IsNullOrEmpty()) return null;
            return
                _DeserializeSafe<T>(json, Actions.Empty<Exception, string>, null, "GetBodySafe", shouldLogJson);
        }

        /// <summary>
        /// The null-conditional check lets a null response or null content give null instead of
        /// throwing.
        /// </summary>
        private static async Task<string> _GetBodyStringSafe(HttpResponseMessage response)
        {
            if (response?.Content == null) return null;
            return await response.Content.ReadAsStringAsync();
        }

        private static async Task<string> _GetBodyStringSafe(HttpRequestMessage request)
        {
            if (request?.Content == null) return null;
            return await request.Content.ReadAsStringAsync();
        }


        /// <summary>
        /// TypeNameHandling.Objects adds a $type entry naming the .NET type to every serialised
        /// object; _Deserialize does not honour it.
        /// </summary>
        public static string SerializeWithTypes<T>(T data, bool indent = true)
        {
            var settings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Objects
            };
            return _Serialize(data, _ToFormat(indent), settings);
        }

        /// <summary>
        /// Each object gets a $id, and later occurrences of the same instance become $ref, so
        /// shared and cyclic references are written once.
        /// </summary>
        public static string SerializeWithReferences<T>(T data, bool indent = true)
        {
            var settings = new JsonSerializerSettings()
            {
                PreserveReferencesHandling = PreserveReferencesHandling.Objects
            };
            return _Serialize(data, _ToFormat(indent), settings);
        }

        /// <summary>
        /// Null settings leave JsonConvert's defaults in place: declared names, nulls written, no
        /// indentation.
        /// </summary>
        public static string SerializeSimple<T>(T item) =>
            _Serialize(item, Formatting.None);

        /// <summary>
        /// This resolver camel-cases property names and also dictionary keys.
        /// </summary>
        public static string SerializeCamelCasePropertyNames<T>(T item) =>
            _Serialize(item, Formatting.None, new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
            });

        public static string SerializeSimpleIndent<T>(T item) =>
            _Serialize(item, Formatting.Indented);

        /// <summary>
        /// Null-valued properties are left out and the output is indented.
        /// </summary>
        public static string SerializeIgnoreNulls<T>(T item) =>
            _Serialize(item, Formatting.Indented, new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore
            });

        public static bool SerializeAreSame<T>(T item1, T item2) where T : class
        {
            // Two nulls compare as the same and one null as different, without serialising.
            if (item1 == null || item2 == null)
                return ReferenceEquals(item1, item2);
            return _Serialize(item1, Formatting.None) == _Serialize(item2, Formatting.None);
        }

        /// <summary>
        /// Comparison uses compact text, so it is equal only when every serialised member matches
        /// in the same order.
        /// </summary>
        public static bool SerializeAreSameStruct<T>(T item1, T item2) where T : struct
            => _Serialize(item1, Formatting.None) == _Serialize(item2, Formatting.None);

        /// <summary>
        /// Clones an object by serializing and deserializing it.
        /// NOTE: This is a destructive copy i.e. it erases anything not serializable.
        /// </summary>
        /// <param name="item">Object to clone</param>
        /// <typeparam name="T">The <see cref="Type"/> of the object</typeparam>
        /// <returns>A destructive copy of the object</returns>
        public static T Clone<T>(T item)
        {
            // Serialised without reference metadata, so objects that were shared become separate
            // copies after the round trip, and a self-referencing graph throws under Newtonsoft's
            // default loop handling.
            string json = _Serialize(item, Formatting.None);
            return _Deserialize<T>(json);
        }

        /// <summary>
        /// bind is never invoked; it only lets T be inferred from a lambda, such as one returning
        /// an anonymous object.
        /// </summary>
        public static T DeserializeAnonymousType<T>(string value, Func<T> bind) => _DeserializeAnonymousType<T>(value);

        public static T DeserializeAnonymousTypeSafe<T>(string value, Func<T> bind, T defaultValue, string message)
        {
            return PerformSafe.PerformWithDefault(() => _DeserializeAnonymousType<T>(value), defaultValue, message, LogEventLevel.Error);
        }

        // ReSharper disable once UnusedParameter.Local
        private static T _DeserializeAnonymousType<T>(string value) => JsonConvert.DeserializeObject<T>(value);

        /// <summary>
        /// true maps to Indented and false to None.
        /// </summary>
        private static Formatting _ToFormat(bool indent) => indent ? Formatting.Indented : Formatting.None;

        private static string _Serialize<T>(T data, Formatting formatting, JsonSerializerSettings settings = null)
        {
            return JsonConvert.SerializeObject(data, formatting, settings);
        }

        private static T _DeserializeSafe<T>(string jsonData, Action<Exception, string> onException, T defaultValue,
            string message, bool shouldLogJson)
        {
            // Unlike JSONHelpers, only null short-circuits; empty or whitespace text is still
            // handed to DeserializeObject.
            if (jsonData == null)
                return defaultValue;

            try
            {
                var value = _Deserialize<T>(jsonData);
                // A null result, such as from a JSON literal null, is replaced by defaultValue.
                return value ?? defaultValue;
            }
            catch (Exception e)
            {
                // shouldLogJson only decides whether the raw JSON appears in the message given to
                // onException.
                var logJsonData = shouldLogJson ? jsonData : "This call does not log Json";
                var errorMessage = "Exception deserialising data.\n"
                                                                   + $"Type:\n{typeof(T)}\n"
                                                                   + $"JSON:\n{logJsonData}\n"
                                                                   + $"Additional:\n{message}";
                onException(e, errorMessage);
                return defaultValue;
            }
        }

        private static T _Deserialize<T>(string jsonData)
        {
            // PreserveReferencesHandling.Objects turns $id and $ref in the input back into shared
            // instances, and TypeNameHandling.None means a $type in the input does not change the
            // created type from T.
            return JsonConvert.DeserializeObject<T>(jsonData,
                new JsonSerializerSettings
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                    TypeNameHandling = TypeNameHandling.None
                });
        }
        
        private static T _DeserializeStruct<T>(string jsonData)
        {
            return JsonConvert.DeserializeObject<T>(jsonData,
                new JsonSerializerSettings
                {
                    PreserveReferencesHandling = PreserveReferencesHandling.Objects,
                    TypeNameHandling = TypeNameHandling.None
                });
        }
    }
}
