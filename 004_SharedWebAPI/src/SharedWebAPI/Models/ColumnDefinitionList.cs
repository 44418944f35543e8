using System.Collections.Generic;
using System.Linq;
using Seldevel.Model;

namespace SharedWebAPI.Models
{
    /// <summary>
    /// A column of the trace grid: the stat it shows and its heading.
    /// </summary>
    public class ColumnDefinition
    {
        public string ColumnName { get; set; }

        public string Title { get; set; }
    }

    public class ColumnDefinitionList : List<ColumnDefinition>
    {
        /// <summary>
        /// One column per stat definition, in their order. A summary's rows are targets of different
        /// traces, whose hop numbers don't compare, so its list leaves the hop column out.
        /// </summary>
        public static ColumnDefinitionList For(StatDefinitions statDefs, bool summary)
        {
            ColumnDefinitionList columns = new ColumnDefinitionList();
            columns.AddRange(statDefs.Where(s => !(summary && s.Name == "Hop")).Select(s => new ColumnDefinition { ColumnName = s.Name, Title = s.Title }));
            return columns;
        }
    }
}
