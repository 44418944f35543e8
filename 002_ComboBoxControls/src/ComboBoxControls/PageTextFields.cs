using System;
using AppKit;
using h;

namespace I
{
    /// <summary>
    /// A secure text field for a page's text input; A(handler) is told when the user enters text.
    /// </summary>
    public class Ih : NSSecureTextField, gL
    {
        Action<gL> focused;
        Action<gL> blurred;

        public void A(Action<Ih> entered) => Activated += (sender, e) => entered(this);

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
    /// A text field for a page's text input (single line) or text area; A(handler) is told when
    /// the user enters text.
    /// </summary>
    public class IH : NSTextField, gL
    {
        Action<gL> focused;
        Action<gL> blurred;

        public IH(bool singleLine)
        {
            UsesSingleLineMode = singleLine;
        }

        public void A(Action<IH> entered) => Activated += (sender, e) => entered(this);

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
