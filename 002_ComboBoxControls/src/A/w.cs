using System.Collections.Generic;

namespace A
{
    /// <summary>
    /// A scripted page as it stands: its HTML source and the values of its form controls by id.
    /// </summary>
    public class w
    {
        public w(string html)
        {
            Html = html;
        }

        public string Html { get; }

        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();
    }
}
