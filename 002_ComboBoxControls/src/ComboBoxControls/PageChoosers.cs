using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace h
{
    /// <summary>
    /// A combo box of a select's options, each known by its value; A(handler) is told when the
    /// user enters a text.
    /// </summary>
    public class hw : NSComboBox, gL
    {
        readonly List<string> values = new List<string>();
        Action<gL> focused;
        Action<gL> blurred;

        /// <summary>
        /// Adds the option unless one with that value is there, and selects it if it is selected.
        /// </summary>
        public void A(string text, string value, bool selected)
        {
            int index = values.IndexOf(value);
            if (index < 0)
            {
                Add(new NSString(text));
                values.Add(value);
                index = values.Count - 1;
            }
            if (selected)
                A(index);
        }

        /// <summary>
        /// Removes every option with its value.
        /// </summary>
        public override void RemoveAll()
        {
            base.RemoveAll();
            values.Clear();
        }

        /// <summary>
        /// Selects the option at the index; a negative index clears the selection.
        /// </summary>
        public void A(int index) => SelectItem(index);

        public void a(int index) => A(index);

        public void A(Action<hw> entered) => Activated += (sender, e) => entered(this);

        NSControl gL.A() => this;
        void gL.B(Action<gL> handler) => focused += handler;
        void gL.A(Action<gL> handler) => blurred += handler;

        public override bool BecomeFirstResponder()
        {
            focused?.Invoke(this);
            return true;
        }

        public override bool ResignFirstResponder()
        {
            blurred?.Invoke(this);
            return true;
        }
    }

    /// <summary>
    /// A slider; A(handler) is told when the user moves it.
    /// </summary>
    public class hX : NSSlider, gL
    {
        Action<gL> focused;
        Action<gL> blurred;

        public void A(Action<hX> moved) => Activated += (sender, e) => moved(this);

        NSControl gL.A() => this;
        void gL.B(Action<gL> handler) => focused += handler;
        void gL.A(Action<gL> handler) => blurred += handler;

        public override bool BecomeFirstResponder()
        {
            focused?.Invoke(this);
            return true;
        }

        public override bool ResignFirstResponder()
        {
            blurred?.Invoke(this);
            return true;
        }
    }
}
