using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using MetaUI;
using Seldevel.Settings;

namespace ScreenService
{
    /// <summary>
    /// Builds screens: a screen's template (ISettingStorage.GetMetaStuff) with its {{settings}}
    /// place filled by the settings it is given, shown as a form whose fields are named by the
    /// settings' paths, and the traits of those settings.
    /// </summary>
    public class ScreenProvider
    {
        readonly ISettingStorage _storage;

        public ScreenProvider(ISettingStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// The settings screen for the settings under namedConfigServerRoot (all of them when it is
        /// empty).
        /// </summary>
        public IScreenResponse LoadSettingsPage(string templateName, string namedConfigServerRoot)
        {
            var meta = _storage.GetServerMetaStuff(templateName);
            var settings = MetaSettings.Deserialize(meta.Settings);
            var root = settings.Find(namedConfigServerRoot) ?? throw new MissingSettingException(namedConfigServerRoot);
            return Render(templateName, meta, root, namedConfigServerRoot, null);
        }

        public IScreenResponse LoadPage(string templateName, object requestParams, object workingState)
        {
            return GetPage(new ScreenRequest { Page = templateName, RequestParams = requestParams, WorkingStateData = workingState });
        }

        public IScreenResponse GetPage(ScreenRequest req)
        {
            var meta = _storage.GetServerMetaStuff(req.Page);
            var settings = req.EditableSettings ?? MetaSettings.Deserialize(meta.Settings);
            var values = new Dictionary<string, object>();
            foreach (var source in new[] { req.RequestParams, req.WorkingStateData }.OfType<IDictionary<string, object>>())
            {
                foreach (var pair in source)
                    values[pair.Key] = pair.Value;
            }
            return Render(req.Page, meta, settings.Root, null, values);
        }

        /// <summary>
        /// GetPage for a request whose parts arrive as JSON text.
        /// </summary>
        public Task<IScreenResponse> ResolveScreens(string screenName, string requestParams, string workingState, string editableSettings)
        {
            return Task.FromResult(GetPage(new ScreenRequest
            {
                Page = screenName,
                RequestParams = ParseValues(requestParams),
                WorkingStateData = ParseValues(workingState),
                EditableSettings = string.IsNullOrEmpty(editableSettings) ? null : MetaSettings.Deserialize(editableSettings),
                ClientPlatform = "web",
            }));
        }

        static IDictionary<string, object> ParseValues(string json)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            return JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(json)
                .ToDictionary(p => p.Key, p => (object)(p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() : p.Value.GetRawText()));
        }

        static IScreenResponse Render(string screenName, IMetaStuff meta, MetaSetting root, string rootPath, IDictionary<string, object> values)
        {
            var form = new StringBuilder();
            if (root != null)
                RenderSetting(form, root, rootPath);

            var html = new StringBuilder(meta.Template)
                .Replace("{{screen}}", WebUtility.HtmlEncode(screenName))
                .Replace("{{settings}}", form.ToString());
            foreach (var pair in values ?? new Dictionary<string, object>())
                html.Replace("{{" + pair.Key + "}}", WebUtility.HtmlEncode(pair.Value?.ToString()));

            return new ScreenResponse { HTML = html.ToString(), SerializedTraits = meta.Traits };
        }

        static void RenderSetting(StringBuilder html, MetaSetting setting, string path)
        {
            string name = WebUtility.HtmlEncode(setting.Name);
            string encodedPath = WebUtility.HtmlEncode(path ?? string.Empty);
            if (setting.Children == null)
            {
                html.Append("<label>").Append(name).Append(" <input name=\"").Append(encodedPath)
                    .Append("\" value=\"").Append(WebUtility.HtmlEncode(setting.Value)).Append("\"></label>\n");
                return;
            }

            html.Append("<fieldset data-path=\"").Append(encodedPath).Append("\"><legend>").Append(name).Append("</legend>\n");
            foreach (var child in setting.Children)
                RenderSetting(html, child, MetaSettings.JoinPath(path, child.Name));
            html.Append("</fieldset>\n");
        }
    }
}
