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
using Seldevel.ScriptedDOMPage;

namespace d
{
    /// <summary>
    /// A page whose DOM its scripts can change. Each form element gets a ControlHtmlElement,
    /// handed to the control factory; after every script, and after every change a control makes,
    /// all elements compare themselves with the DOM and raise their change events. Scripts see
    /// the document as "document" and the page's host as "host".
    /// </summary>
    public class dm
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
        readonly B.Bg invoke;
        readonly Type[] scriptTypes;
        readonly List<ControlHtmlElement> elements = new List<ControlHtmlElement>();
        readonly IBrowsingContext context = BrowsingContext.New(Configuration.Default.WithCss());
        Func<string, string> loadText;
        Action<ControlHtmlElement> createControl;
        Action closeRequested;
        Action<string> testHub;
        Action testAgent;
        B.BG handler;
        string source = string.Empty;
        IHtmlDocument document;
        Engine engine;
        int lastIdent;

        public event Action PT;
        public event Action Pt;
        public event Action Pq;

        /// <param name="invoke">Runs the page's calls to its host and control factory on the views' thread.</param>
        /// <param name="scriptTypes">Types that scripts may use by their names.</param>
        public dm(Container container, B.Bg invoke, Type[] scriptTypes)
        {
            this.container = container;
            this.invoke = invoke;
            this.scriptTypes = scriptTypes;
        }

        public B.BG b() => handler;

        public void A(B.BG handler) => this.handler = handler;

        public void A(Func<string, string> loadText) => this.loadText = loadText;

        public void A(Action<ControlHtmlElement> createControl) => this.createControl = createControl;

        public void A(Action closeRequested) => this.closeRequested = closeRequested;

        public void B(Action<string> testHub) => this.testHub = testHub;

        public void B(Action testAgent) => this.testAgent = testAgent;

        public Container a() => container;

        public A.w A()
        {
            var state = new A.w(source);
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
        public void A(A.w state)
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
            B();
        }

        /// <summary>
        /// Hands the document, as it now stands, to the renderer.
        /// </summary>
        public void B()
        {
            if (document != null)
                container.RequestRender(document.DocumentElement.OuterHtml);
        }

        public void A(string script)
        {
            if (engine == null)
                throw new InvalidOperationException("No page is loaded");
            Run(script, null);
            Sync();
            B();
        }

        /// <summary>
        /// Once the document size is known the controls are laid out down the page, in document
        /// order, a margin apart.
        /// </summary>
        public void c()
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
                B();
        }

        /// <summary>
        /// What scripts reach as "host".
        /// </summary>
        public class Host
        {
            readonly dm page;

            internal Host(dm page)
            {
                this.page = page;
            }

            public string send(string name, string argument) => page.handler?.Invoke(name, argument);

            public string resource(string path) => page.loadText(path);

            public void close() => page.invoke(() => page.closeRequested?.Invoke());

            public void testHub(string configuration) => page.invoke(() => page.testHub?.Invoke(configuration));

            public void testAgent() => page.invoke(() => page.testAgent?.Invoke());

            public void PT() => page.invoke(() => page.PT?.Invoke());

            public void Pt() => page.invoke(() => page.Pt?.Invoke());

            public void Pq() => page.invoke(() => page.Pq?.Invoke());
        }
    }
}
