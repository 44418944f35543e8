using System;
using System.Collections.Generic;
using AppKit;
using Foundation;

namespace ComboBoxControls
{
    /// <summary>
    /// A combo box of a select's options, each known by its value; an entered handler is told when
    /// the user enters a text.
    /// </summary>
    public class PageComboBox : NSComboBox, IPageControl
    {
        readonly List<string> values = new List<string>();
        Action<IPageControl> focused;
        Action<IPageControl> blurred;

        /// <summary>
        /// Adds the option unless one with that value is there, and selects it if it is selected.
        /// </summary>
        public void AddOption(string text, string value, bool selected)
        {
            int index = values.IndexOf(value);
            if (index < 0)
            {
                Add(new NSString(text));
                values.Add(value);
                index = values.Count - 1;
            }
            if (selected)
                SelectItem(index);
        }

        /// <summary>
        /// Removes every option with its value.
        /// </summary>
        public override void RemoveAll()
        {
            base.RemoveAll();
            values.Clear();
        }

        public void AddEnteredHandler(Action<PageComboBox> entered) => Activated += (sender, e) => entered(this);

        NSControl IPageControl.GetView() => this;
        void IPageControl.AddFocusedHandler(Action<IPageControl> handler) => focused += handler;
        void IPageControl.AddBlurredHandler(Action<IPageControl> handler) => blurred += handler;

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
    /// A slider; a moved handler is told when the user moves it.
    /// </summary>
    public class PageSlider : NSSlider, IPageControl
    {
        Action<IPageControl> focused;
        Action<IPageControl> blurred;

        public void AddMovedHandler(Action<PageSlider> moved) => Activated += (sender, e) => moved(this);

        NSControl IPageControl.GetView() => this;
        void IPageControl.AddFocusedHandler(Action<IPageControl> handler) => focused += handler;
        void IPageControl.AddBlurredHandler(Action<IPageControl> handler) => blurred += handler;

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
