using System;

namespace Seldevel.ScriptedDOMPage
{
    /// <summary>
    /// Base of the views that show a scripted page.
    /// </summary>
    public abstract class ScriptedPageView
    {
    }

    /// <summary>
    /// Answers a page script's call to its host: a command name and its argument.
    /// </summary>
    public delegate string ScriptHandler(string name, string argument);

    /// <summary>
    /// Runs work on the thread that owns the views.
    /// </summary>
    public delegate void MainThreadInvoker(Action work);
}
