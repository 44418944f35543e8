// Stand-in for Xamarin.Mac's AppKit controls: NSControl, NSTextField, NSSecureTextField, NSButton,
// NSSlider, NSComboBox with its data source and delegate.
using System;
using System.Collections.Generic;
using CoreGraphics;
using Foundation;

namespace AppKit
{
    public enum NSTextFieldBezelStyle { Square, Rounded }
    public enum NSBezelStyle { Rounded = 1, RegularSquare = 2 }
    public enum NSButtonType { MomentaryPushIn = 7, Switch = 3, Radio = 4 }
    public enum NSCellStateValue { Off = 0, On = 1 }
    public enum NSTickMarkPosition { Below = 0, Above = 1 }

    /// <summary>
    /// A control sends its action (Activated) when the user uses it; PerformClick does what a
    /// user's click or Return does.
    /// </summary>
    public class NSControl : NSView
    {
        public event EventHandler Activated;

        public bool Enabled { get; set; } = true;
        public virtual string StringValue { get; set; } = string.Empty;
        public virtual double DoubleValue { get; set; }
        public float FloatValue => (float)DoubleValue;
        public NSFont Font { get; set; }

        public override bool AcceptsFirstResponder() => Enabled;

        public virtual void PerformClick(NSObject sender)
        {
            if (Enabled)
                Activated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sizes the control to its text in its font, roughly six tenths of the point size a
        /// character.
        /// </summary>
        public virtual void SizeToFit()
        {
            double points = Font != null ? (double)Font.PointSize : 13;
            SetFrameSize(new CGSize(StringValue.Length * points * 0.6 + 24, points + 8));
        }
    }

    public class NSTextField : NSControl
    {
        public string PlaceholderString { get; set; } = string.Empty;
        public bool Editable { get; set; } = true;
        public bool DrawsBackground { get; set; }
        public bool UsesSingleLineMode { get; set; }
        public NSColor BackgroundColor { get; set; }
        public NSColor TextColor { get; set; }
        public NSTextFieldBezelStyle BezelStyle { get; set; }
    }

    public class NSSecureTextField : NSTextField
    {
    }

    /// <summary>
    /// A click turns a switch over and turns a radio on before the action is sent.
    /// </summary>
    public class NSButton : NSControl
    {
        NSButtonType type = NSButtonType.MomentaryPushIn;

        public string Title { get => StringValue; set => StringValue = value ?? string.Empty; }
        public NSBezelStyle BezelStyle { get; set; }
        public NSCellStateValue State { get; set; }
        public NSColor ContentTintColor { get; set; }

        public void SetButtonType(NSButtonType type) => this.type = type;

        public override void PerformClick(NSObject sender)
        {
            if (Enabled && type == NSButtonType.Switch)
                State = State == NSCellStateValue.On ? NSCellStateValue.Off : NSCellStateValue.On;
            else if (Enabled && type == NSButtonType.Radio)
                State = NSCellStateValue.On;
            base.PerformClick(sender);
        }
    }

    /// <summary>
    /// Keeps its value inside its range.
    /// </summary>
    public class NSSlider : NSControl
    {
        double value;

        public double MinValue { get; set; }
        public double MaxValue { get; set; } = 1;
        public double AltIncrementValue { get; set; }
        public NSTickMarkPosition TickMarkPosition { get; set; }

        public override double DoubleValue
        {
            get => value;
            set => this.value = Math.Min(MaxValue, Math.Max(MinValue, value));
        }
    }

    public class NSComboBoxDataSource : NSObject
    {
        public virtual nint ItemCount(NSComboBox comboBox) => 0;
        public virtual nint IndexOfItem(NSComboBox comboBox, string value) => -1;
        public virtual NSObject ObjectValueForItem(NSComboBox comboBox, nint index) => null;
    }

    public class NSComboBoxDelegate : NSObject
    {
        public virtual void WillPopUp(NSNotification notification) { }
        public virtual void SelectionChanged(NSNotification notification) { }
    }

    /// <summary>
    /// Reads its rows from its data source when UsesDataSource is set, otherwise from its own
    /// list. A change of selection, by the user or by SelectItem, tells the delegate and raises
    /// SelectionChanged.
    /// </summary>
    public class NSComboBox : NSTextField
    {
        public static readonly NSString WillPopUpNotification = new NSString("NSComboBoxWillPopUpNotification");
        public static readonly NSString SelectionDidChangeNotification = new NSString("NSComboBoxSelectionDidChangeNotification");

        readonly List<NSObject> items = new List<NSObject>();
        nint selectedIndex = -1;
        nint count;

        public event EventHandler SelectionChanged;

        public bool UsesDataSource { get; set; }
        public NSComboBoxDataSource DataSource { get; set; }
        public NSComboBoxDelegate Delegate { get; set; }
        public nint SelectedIndex => selectedIndex;
        public nint Count => UsesDataSource ? count : items.Count;

        public NSObject ObjectValue
        {
            get => new NSString(StringValue);
            set => StringValue = value?.ToString() ?? string.Empty;
        }

        public void Add(NSObject value) => items.Add(value);

        public virtual void RemoveAll()
        {
            items.Clear();
            selectedIndex = -1;
        }

        public void ReloadData()
        {
            count = DataSource?.ItemCount(this) ?? 0;
        }

        NSObject ItemAt(nint index) => UsesDataSource ? DataSource.ObjectValueForItem(this, index) : items[(int)index];

        public void SelectItem(nint index)
        {
            if (UsesDataSource)
                ReloadData();
            var next = index >= 0 && index < Count ? index : -1;
            if (next == selectedIndex)
                return;
            selectedIndex = next;
            if (next >= 0)
                StringValue = ItemAt(next)?.ToString() ?? string.Empty;
            Delegate?.SelectionChanged(new NSNotification(SelectionDidChangeNotification, this));
            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Opens the list as the user's click on the arrow does: tells the delegate, then returns
        /// the rows shown.
        /// </summary>
        public string[] PopUp()
        {
            Delegate?.WillPopUp(new NSNotification(WillPopUpNotification, this));
            if (UsesDataSource)
                ReloadData();
            var shown = new string[Count];
            for (int i = 0; i < shown.Length; i++)
                shown[i] = ItemAt(i)?.ToString();
            return shown;
        }
    }
}
