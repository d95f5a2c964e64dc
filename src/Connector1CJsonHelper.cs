/*
 * Holds the one serializer options instance shared by the HTTP client and the in-memory connector:
 * enums are written as names, and property names are matched case-insensitively.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Solo.Connector1C.Client
{
    public class Connector1CJsonHelper
    {
        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions
        {
            Converters = { new JsonStringEnumConverter() },
            PropertyNameCaseInsensitive = true
        };
    }
}
