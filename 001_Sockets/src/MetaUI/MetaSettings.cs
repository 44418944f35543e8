using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace MetaUI
{
    /// <summary>
    /// A tree of settings. Paths name a setting by the names from the root down, joined by '/'
    /// (the root's own name is not part of a path).
    /// </summary>
    public class MetaSettings
    {
        public const char PathSeparator = '/';

        public MetaSetting Root { get; set; }

        /// <summary>
        /// Returns null when no setting has that path; an empty path is the root.
        /// </summary>
        public MetaSetting Find(string path)
        {
            var node = Root;
            foreach (var name in SplitPath(path))
            {
                node = node?.Children?.FirstOrDefault(c => c.Name == name);
            }
            return node;
        }

        public string Serialize()
        {
            return JsonSerializer.Serialize(Root, MetaJson.Options);
        }

        public static MetaSettings Deserialize(string json)
        {
            return new MetaSettings { Root = string.IsNullOrEmpty(json) ? null : JsonSerializer.Deserialize<MetaSetting>(json, MetaJson.Options) };
        }

        public static string[] SplitPath(string path)
        {
            return (path ?? string.Empty).Split(PathSeparator, System.StringSplitOptions.RemoveEmptyEntries);
        }

        public static string JoinPath(string parent, string name)
        {
            return string.IsNullOrEmpty(parent) ? name : parent + PathSeparator + name;
        }
    }

    /// <summary>
    /// One setting: a value, or (when Children is set) a group of settings.
    /// </summary>
    public class MetaSetting
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public List<MetaSetting> Children { get; set; }

        public MetaSetting Clone(string name)
        {
            return new MetaSetting
            {
                Name = name,
                Value = Value,
                Children = Children?.Select(c => c.Clone(c.Name)).ToList(),
            };
        }
    }

    internal static class MetaJson
    {
        public static readonly JsonSerializerOptions Options = new JsonSerializerOptions(JsonSerializerDefaults.Web) { WriteIndented = true };
    }
}
