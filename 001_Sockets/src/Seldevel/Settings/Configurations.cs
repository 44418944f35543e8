/*
 * Holds a configuration's name, ID and shared settings, and lets System.Text.Json handle the
 * ISharedSettings property: its converter reads JSON into a SharedConfiguration and writes
 * whatever runtime type the property holds.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Seldevel.Settings
{
    public class BaseConfiguration : IBaseConfiguration
    {
        public string Name { get; set; }

        public string ID { get; set; }

        [JsonConverter(typeof(SharedSettingsConverter))]
        public ISharedSettings Shared { get; set; } = new SharedConfiguration();
    }

    public class SharedConfiguration : ISharedSettings
    {
        public string Description { get; set; }

        public int LatencyLevelWarn { get; set; }

        public int LatencyLevelCritical { get; set; }

        public SharedConfiguration Clone()
        {
            // A shallow copy; all the members are strings and ints, so changing the copy leaves
            // the original as it was.
            return (SharedConfiguration)MemberwiseClone();
        }
    }

    /// <summary>
    /// Reads and writes an ISharedSettings as the SharedConfiguration that holds it.
    /// </summary>
    public class SharedSettingsConverter : JsonConverter<ISharedSettings>
    {
        public override ISharedSettings Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            // Any JSON object read here becomes a SharedConfiguration, whatever type first wrote
            // it.
            return JsonSerializer.Deserialize<SharedConfiguration>(ref reader, options);
        }

        public override void Write(Utf8JsonWriter writer, ISharedSettings value, JsonSerializerOptions options)
        {
            // Serializing by the runtime type writes all of that type's properties, not only the
            // interface's.
            JsonSerializer.Serialize(writer, value, value.GetType(), options);
        }
    }
}
