/*
 * A connector message: its id, its type and its payload as raw JSON text, which defaults to an
 * empty object.
 */
using System;
using Solo.Connector1C.Client.Types;

namespace Solo.Connector1C.Client
{
    public class ConnectorMessage
    {
        public Guid Id { get; set; }
        public ConnectorMessageType Type { get; set; }
        public string JsonValue { get; set; } = "{}";
    }
}
