using System;

namespace B
{
    /// <summary>
    /// Base of the views that show a scripted page.
    /// </summary>
    public abstract class Bf
    {
    }

    /// <summary>
    /// Answers a page script's call to its host: a command name and its argument.
    /// </summary>
    public delegate string BG(string name, string argument);

    /// <summary>
    /// Runs work on the thread that owns the views.
    /// </summary>
    public delegate void Bg(Action work);
}
