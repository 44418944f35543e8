namespace Dialogs
{
    /// <summary>
    /// An alert button: its title and the value the alert gives when it is chosen.
    /// </summary>
    public class AlertButton<T>
    {
        AlertButton(string title, T value)
        {
            Title = title;
            Value = value;
        }

        public string Title { get; }

        public T Value { get; }

        public static AlertButton<T> Create(string title, T value) => new AlertButton<T>(title, value);
    }
}
