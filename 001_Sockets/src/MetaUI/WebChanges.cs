using System.Collections.Generic;

namespace MetaUI
{
    /// <summary>
    /// The changes a web page made to its settings, in the order it made them.
    /// </summary>
    public class WebChanges
    {
        public List<WebChange> Changes { get; set; } = new List<WebChange>();
    }

    /// <summary>
    /// Path names the setting as MetaSettings.Find takes it.
    /// </summary>
    public class WebChange
    {
        public string Path { get; set; }

        public string Value { get; set; }
    }
}
