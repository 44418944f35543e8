using System;
using System.Collections.Generic;
using System.Linq;
using AngleSharp.Dom;
using AngleSharp.Html.Dom;
using LiteHtmlSharp;

namespace Seldevel.ScriptedDOMPage
{
    public struct ControlElementPosition
    {
        public float X;
        public float Y;

        public ControlElementPosition(float x, float y)
        {
            X = x;
            Y = y;
        }
    }

    public struct ControlElementSize
    {
        public float Width;
        public float Height;

        public ControlElementSize(float width, float height)
        {
            Width = width;
            Height = height;
        }
    }

    public class SelectOption
    {
        public SelectOption(string text, string value, bool selected)
        {
            Text = text;
            Value = value;
            Selected = selected;
        }

        public string Text { get; }
        public string Value { get; }
        public bool Selected { get; }
    }

    /// <summary>
    /// A form element of a scripted page, as a native control sees it. Changes made through its
    /// members go into the DOM and are handed to the page (raise), which runs the element's
    /// handler attribute and then calls Sync on every element; Sync compares the DOM with what
    /// the element last saw and raises the change events.
    /// </summary>
    public abstract class ControlHtmlElement
    {
        readonly Action<ControlHtmlElement, string> raise;
        Dictionary<string, string> attributes;
        bool disabled;

        protected ControlHtmlElement(IHtmlElement htmlElement, Container container, int tagIdent, Action<ControlHtmlElement, string> raise)
        {
            HtmlElement = htmlElement;
            LiteHtmlContainer = container;
            LiteHtmlTagIdent = tagIdent;
            this.raise = raise;
            attributes = ReadAttributes();
            disabled = IsDisabled;
            Size = Measure();
        }

        public IHtmlElement HtmlElement { get; }
        public Container LiteHtmlContainer { get; }
        public int LiteHtmlTagIdent { get; }
        public ControlElementSize Size { get; private set; }
        public ControlElementPosition Position { get; private set; }
        public bool IsDisabled => HtmlElement.HasAttribute("disabled");

        public event Action<ControlHtmlElement, ControlElementPosition> RenderedPositionChanged;
        public event Action<ControlHtmlElement, ControlElementSize> SizeChanged;
        public event Action<ControlHtmlElement> GainedFocus;
        public event Action<ControlHtmlElement> IsDisabledStateChanged;
        public event Action<ControlHtmlElement> RemovedFromDom;
        public event Action<ControlHtmlElement, IHtmlElement, string> AttributeChanged;

        /// <summary>
        /// The element takes the focus: its listeners hear of it and its onfocus handler runs.
        /// </summary>
        public void Focus()
        {
            GainedFocus?.Invoke(this);
            raise(this, "onfocus");
        }

        public void Blur() => raise(this, "onblur");

        /// <summary>
        /// The value for the page state; setting it changes the DOM without running a handler.
        /// </summary>
        internal virtual string StateValue { get => null; set { } }

        protected void Changed() => raise(this, "onchange");

        protected void Clicked() => raise(this, "onclick");

        protected abstract ControlElementSize Measure();

        protected abstract void SyncState();

        internal void Place(ControlElementPosition position)
        {
            if (position.X != Position.X || position.Y != Position.Y)
            {
                Position = position;
                RenderedPositionChanged?.Invoke(this, position);
            }
        }

        internal void Remove() => RemovedFromDom?.Invoke(this);

        /// <summary>
        /// False, after raising RemovedFromDom, once the element has left the document.
        /// </summary>
        internal bool Sync(IDocument document)
        {
            if (!document.Contains(HtmlElement))
            {
                Remove();
                return false;
            }
            var now = ReadAttributes();
            var changed = now.Keys.Union(attributes.Keys).Where(name => Get(now, name) != Get(attributes, name)).ToList();
            attributes = now;
            foreach (var name in changed)
                AttributeChanged?.Invoke(this, HtmlElement, name);
            if (IsDisabled != disabled)
            {
                disabled = IsDisabled;
                IsDisabledStateChanged?.Invoke(this);
            }
            var size = Measure();
            if (size.Width != Size.Width || size.Height != Size.Height)
            {
                Size = size;
                SizeChanged?.Invoke(this, size);
            }
            SyncState();
            return true;
        }

        Dictionary<string, string> ReadAttributes() => HtmlElement.Attributes.ToDictionary(a => a.Name, a => a.Value);

        static string Get(Dictionary<string, string> values, string name) => values.TryGetValue(name, out var value) ? value : null;
    }
}
