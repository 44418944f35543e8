using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AngleSharp;
using AngleSharp.Attributes;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using Jint;
using Jint.Runtime.Interop;
using LiteHtmlSharp;

namespace Seldevel.ScriptedDOMPage
{
    /// <summary>
    /// A page whose DOM its scripts can change. Each form element gets a ControlHtmlElement,
    /// handed to the control factory; after every script, and after every change a control makes,
    /// all elements compare themselves with the DOM and raise their change events. Scripts see
    /// the document as "document" and the page's host as "host".
    /// </summary>
    public class ScriptedPage
    {
        const float Margin = 8;

        /// <summary>
        /// Scripts reach each DOM member by its DOM name too (checked, innerHTML), which AngleSharp
        /// gives on the interface that declares the member.
        /// </summary>
        static readonly TypeResolver DomNames = new TypeResolver
        {
            MemberNameCreator = member => member.ReflectedType.GetInterfaces()
                .SelectMany(face => face.GetMember(member.Name))
                .SelectMany(declared => declared.GetCustomAttributes<DomNameAttribute>())
                .Select(name => name.OfficialName)
                .Prepend(member.Name)
        };

        readonly Container container;
        readonly MainThreadInvoker invoke;
        readonly Type[] scriptTypes;
        readonly List<ControlHtmlElement> elements = new List<ControlHtmlElement>();
        readonly IBrowsingContext context = BrowsingContext.New(Configuration.Default.WithCss());
        Func<string, string> loadText;
        Action<ControlHtmlElement> createControl;
        Action closeRequested;
        Action<string> testHub;
        Action testAgent;
        ScriptHandler handler;
        string source = string.Empty;
        IHtmlDocument document;
        Engine engine;
        int lastIdent;

        public event Action HostActionRequested;
        public event Action OtherHostActionRequested;
        public event Action AutoSentinelConfigRequested;

        /// <param name="invoke">Runs the page's calls to its host and control factory on the views' thread.</param>
        /// <param name="scriptTypes">Types that scripts may use by their names.</param>
        public ScriptedPage(Container container, MainThreadInvoker invoke, Type[] scriptTypes)
        {
            this.container = container;
            this.invoke = invoke;
            this.scriptTypes = scriptTypes;
        }

        public ScriptHandler GetScriptHandler() => handler;

        public void SetScriptHandler(ScriptHandler handler) => this.handler = handler;

        public void SetTextLoader(Func<string, string> loadText) => this.loadText = loadText;

        public void SetControlFactory(Action<ControlHtmlElement> createControl) => this.createControl = createControl;

        public void SetCloseHandler(Action closeRequested) => this.closeRequested = closeRequested;

        public void SetTestHubHandler(Action<string> testHub) => this.testHub = testHub;

        public void SetTestAgentHandler(Action testAgent) => this.testAgent = testAgent;

        public Container GetContainer() => container;

        public PageState GetState()
        {
            var state = new PageState(source);
            foreach (var element in elements)
            {
                string value = element.StateValue;
                if (!string.IsNullOrEmpty(element.HtmlElement.Id) && value != null)
                    state.Values[element.HtmlElement.Id] = value;
            }
            return state;
        }

        /// <summary>
        /// Loads a page: the old page's elements leave, the new one's scripts run in document
        /// order (a src is read through the resource loader), the saved values are applied, a
        /// control is made for each form element and the page is rendered.
        /// </summary>
        public void SetState(PageState state)
        {
            foreach (var element in elements)
                element.Remove();
            elements.Clear();
            source = state.Html ?? string.Empty;
            document = new HtmlParser(new HtmlParserOptions(), context).ParseDocument(source);
            engine = new Engine(options => options.SetTypeResolver(DomNames));
            engine.SetValue("document", document);
            engine.SetValue("host", new Host(this));
            foreach (var type in scriptTypes)
                engine.SetValue(type.Name, type);
            foreach (var script in document.Scripts.ToList())
                Run(string.IsNullOrEmpty(script.Source) ? script.Text : loadText(script.GetAttribute("src")), null);
            Sync();
            foreach (var element in elements)
            {
                if (!string.IsNullOrEmpty(element.HtmlElement.Id) && state.Values.TryGetValue(element.HtmlElement.Id, out var value))
                    element.StateValue = value;
            }
            Sync();
            Render();
        }

        /// <summary>
        /// Hands the document, as it now stands, to the renderer.
        /// </summary>
        public void Render()
        {
            if (document != null)
                container.RequestRender(document.DocumentElement.OuterHtml);
        }

        public void ExecuteScript(string script)
        {
            if (engine == null)
                throw new InvalidOperationException("No page is loaded");
            Run(script, null);
            Sync();
            Render();
        }

        /// <summary>
        /// Once the document size is known the controls are laid out down the page, in document
        /// order, a margin apart.
        /// </summary>
        public void PlaceControls()
        {
            float y = Margin;
            foreach (var element in elements)
            {
                element.Place(new ControlElementPosition(Margin, y));
                y += element.Size.Height + Margin;
            }
        }

        void Run(string code, IHtmlElement self)
        {
            if (string.IsNullOrEmpty(code))
                return;
            if (self == null)
            {
                engine.Execute(code);
                return;
            }
            engine.SetValue("__element", self);
            engine.Execute("(function () {\n" + code + "\n}).call(__element);");
        }

        /// <summary>
        /// Wraps the form elements that have none yet, then brings every element in step.
        /// </summary>
        void Sync()
        {
            var wrapped = new HashSet<IHtmlElement>(elements.Select(e => e.HtmlElement));
            foreach (var node in document.QuerySelectorAll("input, textarea, select, button").OfType<IHtmlElement>())
            {
                if (wrapped.Contains(node))
                    continue;
                var element = Wrap(node);
                if (element == null)
                    continue;
                elements.Add(element);
                if (createControl != null)
                    invoke(() => createControl(element));
            }
            foreach (var element in elements.ToList())
            {
                if (!element.Sync(document))
                    elements.Remove(element);
            }
        }

        ControlHtmlElement Wrap(IHtmlElement node)
        {
            int ident = ++lastIdent;
            if (node is IHtmlTextAreaElement)
                return new TextBoxControlHtmlElement(node, container, ident, OnElementEvent);
            if (node is IHtmlSelectElement)
                return new SelectControlHtmlElement(node, container, ident, OnElementEvent);
            if (node is IHtmlButtonElement)
                return new ButtonControlHtmlElement(node, container, ident, OnElementEvent);
            switch (((IHtmlInputElement)node).Type)
            {
                case "checkbox": return new CheckableControlHtmlElement(node, container, ident, OnElementEvent);
                case "radio": return new RadioControlHtmlElement(node, container, ident, OnElementEvent);
                case "range": return new RangeControlHtmlElement(node, container, ident, OnElementEvent);
                case "button":
                case "submit":
                case "reset": return new ButtonControlHtmlElement(node, container, ident, OnElementEvent);
                case "hidden":
                case "file":
                case "image":
                case "color":
                    return null;
                default: return new TextBoxControlHtmlElement(node, container, ident, OnElementEvent);
            }
        }

        /// <summary>
        /// An element's event: its handler attribute (onchange, onclick, ...) runs with the
        /// element as this, then everything is brought in step.
        /// </summary>
        void OnElementEvent(ControlHtmlElement element, string handlerAttribute)
        {
            string code = element.HtmlElement.GetAttribute(handlerAttribute);
            Run(code, element.HtmlElement);
            Sync();
            if (!string.IsNullOrEmpty(code))
                Render();
        }

        /// <summary>
        /// What scripts reach as "host".
        /// </summary>
        public class Host
        {
            readonly ScriptedPage page;

            internal Host(ScriptedPage page)
            {
                this.page = page;
            }

            public string send(string name, string argument) => page.handler?.Invoke(name, argument);

            public string resource(string path) => page.loadText(path);

            public void close() => page.invoke(() => page.closeRequested?.Invoke());

            public void testHub(string configuration) => page.invoke(() => page.testHub?.Invoke(configuration));

            public void testAgent() => page.invoke(() => page.testAgent?.Invoke());

            public void requestHostAction() => page.invoke(() => page.HostActionRequested?.Invoke());

            public void requestOtherHostAction() => page.invoke(() => page.OtherHostActionRequested?.Invoke());

            public void openAutoSentinelConfig() => page.invoke(() => page.AutoSentinelConfigRequested?.Invoke());
        }
    }
}
