using System;

namespace Dialogs
{
    /// <summary>
    /// A dialog button: its title and what it does when pressed.
    /// </summary>
    public class ButtonModel
    {
        public ButtonModel(string title, Action action)
        {
            ButtonTitle = title;
            this.action = action;
        }

        public string ButtonTitle { get; }

        public Action action { get; }
    }
}
