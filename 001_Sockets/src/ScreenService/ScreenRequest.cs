using MetaUI;

namespace ScreenService
{
    /// <summary>
    /// What a page asks of a screen. RequestParams and WorkingStateData are name/value objects
    /// (an ExpandoObject or any IDictionary of string and object); their values fill the
    /// template's {{name}} places. EditableSettings, when given, are shown instead of the stored
    /// settings.
    /// </summary>
    public class ScreenRequest
    {
        public string Page { get; set; }
        public object RequestParams { get; set; }
        public object WorkingStateData { get; set; }
        public MetaSettings EditableSettings { get; set; }
        public string ClientPlatform { get; set; }
    }

    public interface IScreenResponse
    {
        string HTML { get; set; }
        string SerializedTraits { get; set; }
    }

    public class ScreenResponse : IScreenResponse
    {
        public string HTML { get; set; }
        public string SerializedTraits { get; set; }
    }
}
