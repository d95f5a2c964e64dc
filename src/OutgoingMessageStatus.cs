/*
 * Status of one outgoing message id. JsonValue is left out of serialized output when it is null,
 * while the other nullable fields are written as null.
 */
using System;
using System.Text.Json.Serialization;

namespace Solo.Connector1C.Client
{
    public sealed class OutgoingMessageStatus
    {
        public Guid Id { get; set; }
        public bool Exists { get; set; }
        public DateTime? HandleTime { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public string? JsonValue { get; set; }
        public bool? Conducted { get; set; }
    }
}
