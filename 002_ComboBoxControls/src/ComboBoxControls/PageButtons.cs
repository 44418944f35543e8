using System;
using System.Collections.Generic;
using AppKit;
using LiteHtmlSharp;

namespace h
{
    /// <summary>
    /// A button of a page: its title fits its width, and it tells its handlers when it takes or
    /// loses the focus.
    /// </summary>
    public abstract class FocusButton : NSButton, gL
    {
        Action<gL> focused;
        Action<gL> blurred;

        public new string Title
        {
            get => base.Title;
            set
            {
                base.Title = value;
                gk.FitWidth(this);
            }
        }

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
    /// A radio button of a named group; A(handler) is told when the user clicks it.
    /// </summary>
    public class hW : FocusButton, gl
    {
        public hW(string groupName)
        {
            GroupName = groupName;
            SetButtonType(NSButtonType.Radio);
        }

        public string GroupName { get; }

        public void A(bool on) => State = on ? NSCellStateValue.On : NSCellStateValue.Off;

        public bool B() => State == NSCellStateValue.On;

        public void A(Action<hW> changed) => Activated += (sender, e) => changed(this);

        public void A(web_color color) => ContentTintColor = gk.Color(color);
    }

    /// <summary>
    /// A check box; A(handler) is told when the user clicks it.
    /// </summary>
    public class hv : FocusButton, gl
    {
        public hv()
        {
            SetButtonType(NSButtonType.Switch);
        }

        public void A(bool on) => State = on ? NSCellStateValue.On : NSCellStateValue.Off;

        public bool a() => State == NSCellStateValue.On;

        public void A(Action<hv> changed) => Activated += (sender, e) => changed(this);

        public void A(web_color color) => ContentTintColor = gk.Color(color);
    }

    /// <summary>
    /// A push button; A(handler) is told when it is pressed.
    /// </summary>
    public class hV : FocusButton
    {
        public hV()
        {
            BezelStyle = NSBezelStyle.Rounded;
        }

        public void A(Action<hV> pressed) => Activated += (sender, e) => pressed(this);
    }

    /// <summary>
    /// The radio groups of a page: when the user turns a radio on, the others of its group go
    /// off. A radio without a group name stands alone.
    /// </summary>
    public class gM
    {
        readonly Dictionary<string, List<hW>> groups = new Dictionary<string, List<hW>>();

        public void A(hW radio)
        {
            if (string.IsNullOrEmpty(radio.GroupName))
                return;
            if (!groups.TryGetValue(radio.GroupName, out var group))
                groups[radio.GroupName] = group = new List<hW>();
            group.Add(radio);
            radio.A(sender =>
            {
                if (!sender.B())
                    return;
                foreach (var other in group)
                {
                    if (other != sender)
                        other.A(false);
                }
            });
        }
    }
}
