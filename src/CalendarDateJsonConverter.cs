/*
 * Reads and writes DateTime JSON values as calendar dates with no time of day. Read accepts only
 * string tokens that parse as a date-time offset, and Write outputs midnight with no zone suffix.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Solo.Connector1C.Client
{
    public sealed class CalendarDateJsonConverter : JsonConverter<DateTime>
    {
        public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            if (reader.TokenType != JsonTokenType.String ||
                !reader.TryGetDateTimeOffset(out var parsed))
                throw new JsonException("Expected an ISO calendar date.");
            // DateTimeOffset.Date takes the date in the value's own offset, not the date in UTC or
            // local time.
            return parsed.Date;
        }

        public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) =>
            writer.WriteStringValue(DateTime.SpecifyKind(value.Date, DateTimeKind.Unspecified));
    }
}
