using System.Collections.Generic;

namespace Seldevel.ScriptedDOMPage
{
    /// <summary>
    /// A scripted page as it stands: its HTML source and the values of its form controls by id.
    /// </summary>
    public class PageState
    {
        public PageState(string html)
        {
            Html = html;
        }

        public string Html { get; }

        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();
    }
}
