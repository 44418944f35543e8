/*
 * The concrete form elements of a scripted page: text boxes, check boxes and radio buttons,
 * buttons, selects and ranges. Each reads its state straight from the DOM element and keeps, in
 * fields set by its constructor, the values it last reported. SyncState compares the DOM with
 * those copies and raises the element's own change events. The public setters skip an unchanged
 * value, write the DOM and then call Changed so the page runs onchange. StateValue writes the DOM
 * without that call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using AngleSharp.Html.Dom;
using LiteHtmlSharp;

namespace Seldevel.ScriptedDOMPage
{
    /// <summary>
    /// A text input or a text area.
    /// </summary>
    public class TextBoxControlHtmlElement : ControlHtmlElement
    {
        /// <summary>
        /// The text and placeholder last reported; SyncState compares the DOM against them.
        /// </summary>
        string text;
        string placeholder;

        /// <summary>
        /// The base constructor calls Measure before these fields are set, so Measure must read
        /// only the DOM.
        /// </summary>
        public TextBoxControlHtmlElement(IHtmlElement element, Container container, int tagIdent, Action<ControlHtmlElement, string> raise)
            : base(element, container, tagIdent, raise)
        {
            text = Text;
            placeholder = Placeholder;
        }

        public event Action<TextBoxControlHtmlElement, string> TextChanged;
        public event Action<TextBoxControlHtmlElement, string> PlaceHolderChanged;

        public bool IsTextArea => HtmlElement is IHtmlTextAreaElement;
        /// <summary>
        /// Any element that is not an input is reported as "textarea".
        /// </summary>
        public string InputType => HtmlElement is IHtmlInputElement input ? input.Type : "textarea";
        public string Placeholder => HtmlElement.GetAttribute("placeholder");

        public string Text
        {
            // The element must be a text area or an input; any other kind fails the cast.
            get => HtmlElement is IHtmlTextAreaElement area ? area.Value : ((IHtmlInputElement)HtmlElement).Value;
            set
            {
                // Returning on an equal value keeps onchange from running when nothing changed.
                if (value == Text)
                    return;
                // TextChanged is not raised here. Changed makes the page run the handler and then
                // call Sync, whose SyncState sees the new text and raises it.
                StateValue = value;
                Changed();
            }
        }

        internal override string StateValue
        {
            get => Text;
            set
            {
                if (HtmlElement is IHtmlTextAreaElement area)
                    area.Value = value;
                else
                    ((IHtmlInputElement)HtmlElement).Value = value;
            }
        }

        /// <summary>
        /// Eight points a character column and sixteen a text-area row.
        /// </summary>
        protected override ControlElementSize Measure()
        {
            // A text area with 20 columns and 3 rows measures 160 by 54 (3 × 16 + 6); an input of
            // size 20 measures 160 by 22.
            if (HtmlElement is IHtmlTextAreaElement area)
                return new ControlElementSize(area.Columns * 8, area.Rows * 16 + 6);
            return new ControlElementSize(((IHtmlInputElement)HtmlElement).Size * 8, 22);
        }

        protected override void SyncState()
        {
            if (Text != text)
            {
                // The field is updated before the event, so a Sync started from a handler does not
                // raise the same change twice.
                text = Text;
                TextChanged?.Invoke(this, text);
            }
            if (Placeholder != placeholder)
            {
                placeholder = Placeholder;
                PlaceHolderChanged?.Invoke(this, placeholder);
            }
        }
    }

    /// <summary>
    /// A check box. Its width of zero lets the native control keep its own.
    /// </summary>
    public class CheckableControlHtmlElement : ControlHtmlElement
    {
        /// <summary>
        /// The checked state last reported by SyncState.
        /// </summary>
        bool isChecked;

        public CheckableControlHtmlElement(IHtmlElement element, Container container, int tagIdent, Action<ControlHtmlElement, string> raise)
            : base(element, container, tagIdent, raise)
        {
            isChecked = IsChecked;
        }

        public event Action<CheckableControlHtmlElement> IsCheckedStateChanged;

        /// <summary>
        /// Check boxes and radio buttons must be input elements; the cast throws for anything else.
        /// </summary>
        protected IHtmlInputElement Input => (IHtmlInputElement)HtmlElement;

        public bool IsChecked
        {
            get => Input.IsChecked;
            set
            {
                if (value == IsChecked)
                    return;
                // Check is virtual, so for a radio button this also unchecks the rest of its
                // group.
                Check(value);
                Changed();
            }
        }

        internal override string StateValue
        {
            get => IsChecked ? "true" : "false";
            // Any string but "true" unchecks, including null.
            set => Check(value == "true");
        }

        protected virtual void Check(bool value) => Input.IsChecked = value;

        protected override ControlElementSize Measure() => new ControlElementSize(0, 18);

        protected override void SyncState()
        {
            if (IsChecked != isChecked)
            {
                isChecked = IsChecked;
                IsCheckedStateChanged?.Invoke(this);
            }
        }
    }

    /// <summary>
    /// A radio button; checking it unchecks the others of its group (same name).
    /// </summary>
    public class RadioControlHtmlElement : CheckableControlHtmlElement
    {
        public RadioControlHtmlElement(IHtmlElement element, Container container, int tagIdent, Action<ControlHtmlElement, string> raise)
            : base(element, container, tagIdent, raise)
        {
        }

        public string GroupName => Input.Name;

        protected override void Check(bool value)
        {
            // Only checking touches the group; an empty or missing name leaves the other radio
            // buttons alone.
            if (value && !string.IsNullOrEmpty(GroupName))
            {
                // The query runs over the whole owning document, so same-named radio buttons
                // anywhere in it are unchecked, not only those in one form.
                foreach (var other in HtmlElement.Owner.QuerySelectorAll("input[type=radio]").OfType<IHtmlInputElement>())
                {
                    if (other != HtmlElement && other.Name == GroupName)
                        other.IsChecked = false;
                }
            }
            // The other buttons are cleared first, then this one is set.
            base.Check(value);
        }
    }

    /// <summary>
    /// A button element or a button input; Value is its label.
    /// </summary>
    public class ButtonControlHtmlElement : ControlHtmlElement
    {
        string value;

        public ButtonControlHtmlElement(IHtmlElement element, Container container, int tagIdent, Action<ControlHtmlElement, string> raise)
            : base(element, container, tagIdent, raise)
        {
            value = Value;
        }

        public event Action<ControlHtmlElement, string> ValueChanged;

        /// <summary>
        /// An input gives its value attribute; a button element gives its trimmed text, so a button
        /// reading " Send " gives "Send".
        /// </summary>
        public string Value => HtmlElement is IHtmlInputElement input ? input.Value : HtmlElement.TextContent.Trim();

        /// <summary>
        /// Only the onclick handler runs; the DOM is not changed here.
        /// </summary>
        public void Click() => Clicked();

        protected override ControlElementSize Measure() => new ControlElementSize(0, 24);

        protected override void SyncState()
        {
            if (Value != value)
            {
                value = Value;
                ValueChanged?.Invoke(this, value);
            }
        }
    }

    /// <summary>
    /// A select. With the data-editable attribute the user may type a text of his own, kept in
    /// data-text; otherwise its text is the selected option's.
    /// </summary>
    public class SelectControlHtmlElement : ControlHtmlElement
    {
        /// <summary>
        /// The key made by OptionsKey, so a change in any option's value or text, or in their
        /// number or order, is noticed.
        /// </summary>
        string options;
        int selectedIndex;
        string text;

        public SelectControlHtmlElement(IHtmlElement element, Container container, int tagIdent, Action<ControlHtmlElement, string> raise)
            : base(element, container, tagIdent, raise)
        {
            options = OptionsKey();
            selectedIndex = SelectedOptionIndex;
            text = Text;
        }

        public event Action<SelectControlHtmlElement> OptionsChanged;
        public event Action<SelectControlHtmlElement> SelectedIndexChanged;
        public event Action<SelectControlHtmlElement, string> TextChanged;

        IHtmlSelectElement Select => (IHtmlSelectElement)HtmlElement;

        public int OptionCount => Select.Length;
        public bool IsEditable => HtmlElement.HasAttribute("data-editable");

        public List<SelectOption> GetOptions() => Select.Options.Select(o => new SelectOption(o.Text, o.Value, o.IsSelected)).ToList();

        public int SelectedOptionIndex
        {
            get => Select.SelectedIndex;
            set
            {
                if (value == SelectedOptionIndex)
                    return;
                SelectIndex(value);
                Changed();
            }
        }

        public string Text
        {
            get
            {
                // An editable select with data-text keeps that text whatever option is selected;
                // without data-text it falls back to the selected option.
                if (IsEditable && HtmlElement.HasAttribute("data-text"))
                    return HtmlElement.GetAttribute("data-text");
                // With no option selected SelectedIndex is -1 and the text is empty.
                return SelectedOptionIndex >= 0 ? Select.Options[SelectedOptionIndex].Text : string.Empty;
            }
            set
            {
                if (value == Text)
                    return;
                if (IsEditable)
                    HtmlElement.SetAttribute("data-text", value);
                else
                    SelectIndex(GetOptions().FindIndex(o => o.Text == value));
                Changed();
            }
        }

        internal override string StateValue
        {
            get => SelectedOptionIndex.ToString(CultureInfo.InvariantCulture);
            // The value must be an integer in invariant form, as the getter writes it; int.Parse
            // throws otherwise.
            set => SelectIndex(int.Parse(value, CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Selects the option at the index alone; a negative index selects none.
        /// </summary>
        void SelectIndex(int index)
        {
            // Every option is written, so at most the one at the index stays selected; an index
            // past the end selects none.
            for (int i = 0; i < Select.Length; i++)
                Select.Options[i].IsSelected = i == index;
        }

        protected override ControlElementSize Measure() => new ControlElementSize(160, 26);

        /// <summary>
        /// Options (a, Apple) and (b, Berry) give "a\tApple\nb\tBerry".
        /// </summary>
        string OptionsKey() => string.Join("\n", GetOptions().Select(o => o.Value + "\t" + o.Text));

        protected override void SyncState()
        {
            if (OptionsKey() != options)
            {
                options = OptionsKey();
                OptionsChanged?.Invoke(this);
            }
            // A change of selection also changes the text of a non-editable select, so TextChanged
            // usually follows SelectedIndexChanged in the same Sync.
            if (SelectedOptionIndex != selectedIndex)
            {
                selectedIndex = SelectedOptionIndex;
                SelectedIndexChanged?.Invoke(this);
            }
            if (Text != text)
            {
                text = Text;
                TextChanged?.Invoke(this, text);
            }
        }
    }

    /// <summary>
    /// A range input: min 0, max 100 and step 1 unless its attributes say otherwise; an empty or
    /// unreadable value stands half way, and every value is kept inside the range.
    /// </summary>
    public class RangeControlHtmlElement : ControlHtmlElement
    {
        /// <summary>
        /// The values last reported by SyncState.
        /// </summary>
        float value;
        float min;
        float max;
        float step;

        public RangeControlHtmlElement(IHtmlElement element, Container container, int tagIdent, Action<ControlHtmlElement, string> raise)
            : base(element, container, tagIdent, raise)
        {
            value = Value;
            min = Min;
            max = Max;
            step = Step;
        }

        public event Action<RangeControlHtmlElement, float> ValueChanged;
        public event Action<RangeControlHtmlElement, float> MinChanged;
        public event Action<RangeControlHtmlElement, float> MaxChanged;
        public event Action<RangeControlHtmlElement, float> StepChanged;

        IHtmlInputElement Input => (IHtmlInputElement)HtmlElement;

        /// <summary>
        /// An absent or unreadable attribute gives the default, so min="abc" reads as 0.
        /// </summary>
        public float Min => Number(HtmlElement.GetAttribute("min"), 0);
        public float Max => Number(HtmlElement.GetAttribute("max"), 100);
        public float Step => Number(HtmlElement.GetAttribute("step"), 1);

        public float Value
        {
            // The value is clamped into [Min, Max]. With the defaults, "" reads 50, "150" reads
            // 100 and "-5" reads 0. If Min exceeds Max, the Max bound wins.
            get => Math.Min(Max, Math.Max(Min, Number(Input.Value, Min + (Max - Min) / 2)));
            set
            {
                if (value == Value)
                    return;
                // Setting 150 with max 100 still writes "150", because 150 differs from the
                // clamped 100; afterwards Value reads 100.
                StateValue = value.ToString(CultureInfo.InvariantCulture);
                Changed();
            }
        }

        internal override string StateValue
        {
            get => Value.ToString(CultureInfo.InvariantCulture);
            // The raw string is stored unclamped; only reading clamps it.
            set => Input.Value = value;
        }

        /// <summary>
        /// NumberStyles.Float takes a sign, a decimal point and an exponent; null text fails to
        /// parse and gives the fallback.
        /// </summary>
        static float Number(string text, float fallback) =>
            float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) ? number : fallback;

        protected override ControlElementSize Measure() => new ControlElementSize(160, 22);

        protected override void SyncState()
        {
            // The assignment inside the call updates the field and passes the new value to the
            // handlers.
            if (Min != min)
                MinChanged?.Invoke(this, min = Min);
            if (Max != max)
                MaxChanged?.Invoke(this, max = Max);
            if (Step != step)
                StepChanged?.Invoke(this, step = Step);
            // Value depends on Min and Max, so a change of the bounds alone can raise
            // ValueChanged. For example, lowering max from 100 to 40 with value 60 makes it read
            // 40.
            if (Value != value)
                ValueChanged?.Invoke(this, value = Value);
        }
    }
}
