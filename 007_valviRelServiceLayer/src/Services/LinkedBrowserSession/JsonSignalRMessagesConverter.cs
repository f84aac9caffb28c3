using System;
using System.Text.Json;
using System.Text.Json.Serialization;
using valviRel.ServiceLayer.Services.LinkedBrowserSession.Dto.Outbound;

namespace valviRel.ServiceLayer.Services.LinkedBrowserSession
{
    /// <summary>
    /// Writes a hub invocation for the page: the method name, and the hub's parameter exactly as
    /// the hub sent it (a JsonElement is written raw, not renamed by the naming policy).
    /// </summary>
    public class JsonSignalRMessagesConverter : JsonConverter<SignalRInvocationsResponse>
    {
        public override SignalRInvocationsResponse Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            => throw new NotSupportedException("Hub invocations are only sent to the page");

        public override void Write(Utf8JsonWriter writer, SignalRInvocationsResponse value, JsonSerializerOptions options)
        {
            writer.WriteStartObject();
            writer.WriteString(_Name(nameof(SignalRInvocationsResponse.MethodName), options), value.MethodName);
            writer.WritePropertyName(_Name(nameof(SignalRInvocationsResponse.Parameter), options));
            if (value.Parameter is JsonElement element)
                element.WriteTo(writer);
            else
                JsonSerializer.Serialize(writer, value.Parameter, value.Parameter?.GetType() ?? typeof(object), options);
            writer.WriteEndObject();
        }

        private static string _Name(string name, JsonSerializerOptions options)
            => options.PropertyNamingPolicy?.ConvertName(name) ?? name;
    }
}
