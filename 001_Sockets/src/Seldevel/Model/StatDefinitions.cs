using System.Collections.Generic;
using System.Linq;

namespace Seldevel.Model
{
    /// <summary>
    /// A statistic that a trace grid shows: the engine's stat name and its column title.
    /// </summary>
    public class StatDefinition
    {
        public string Name { get; set; }

        public string Title { get; set; }
    }

    public class StatDefinitions : List<StatDefinition>
    {
        /// <summary>
        /// The names of the defined statistics, for the engine's stats call.
        /// </summary>
        public string[] GetNames()
        {
            return this.Select(s => s.Name).ToArray();
        }
    }
}
