using System;
using AppKit;

namespace ComboBoxControls
{
    /// <summary>
    /// A secure text field for a page's text input; an entered handler is told when the user enters
    /// text.
    /// </summary>
    public class PageSecureTextField : NSSecureTextField, IPageControl
    {
        Action<IPageControl> focused;
        Action<IPageControl> blurred;

        public void AddEnteredHandler(Action<PageSecureTextField> entered) => Activated += (sender, e) => entered(this);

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
    /// A text field for a page's text input (single line) or text area; an entered handler is told
    /// when the user enters text.
    /// </summary>
    public class PageTextField : NSTextField, IPageControl
    {
        Action<IPageControl> focused;
        Action<IPageControl> blurred;

        public PageTextField(bool singleLine)
        {
            UsesSingleLineMode = singleLine;
        }

        public void AddEnteredHandler(Action<PageTextField> entered) => Activated += (sender, e) => entered(this);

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
