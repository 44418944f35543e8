using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Seldevel.Licensing;

namespace MetaUI
{
    public enum TraitType
    {
        Group,
        List,
        Text,
        Number,
        Choice
    }

    /// <summary>
    /// Describes the settings of a MetaSettings tree: what each one is and which values it takes.
    /// </summary>
    public class TraitTree
    {
        public MetaTrait Root { get; set; }

        /// <summary>
        /// The trait of the setting at a path; every child of a List shares its Item trait.
        /// </summary>
        public MetaTrait Find(string path)
        {
            var trait = Root;
            foreach (var name in MetaSettings.SplitPath(path))
            {
                if (trait == null)
                    return null;
                trait = trait.Type == TraitType.List ? trait.Item : trait.Children?.FirstOrDefault(c => c.Name == name);
            }
            return trait;
        }

        public string Serialize()
        {
            return JsonSerializer.Serialize(Root, MetaJson.Options);
        }
    }

    public class MetaTrait
    {
        public string Name { get; set; }


        [JsonConverter(typeof(JsonStringEnumConverter))]
        public TraitType Type { get; set; }

        /// <summary>
        /// The least value of a Number.
        /// </summary>
        public int? Min { get; set; }

        public List<TraitChoice> Choices { get; set; }

        public List<MetaTrait> Children { get; set; }

        /// <summary>
        /// The trait of each entry of a List.
        /// </summary>
        public MetaTrait Item { get; set; }
    }

    public class TraitChoice
    {
        public string Value { get; set; }

        public string Label { get; set; }

        [JsonConverter(typeof(JsonStringEnumConverter))]
        public LicenseStatusMode RequiredLicenseMode { get; set; }
    }
}
