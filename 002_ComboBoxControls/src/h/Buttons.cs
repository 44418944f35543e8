using System;
using System.Collections.Generic;
using AppKit;
using LiteHtmlSharp;

namespace h
{
    /// <summary>
    /// A radio button of a named group; A(handler) is told when the user clicks it.
    /// </summary>
    public class hW : NSButton, gL, gl
    {
        Action<gL> focused;
        Action<gL> blurred;

        public hW(string groupName)
        {
            GroupName = groupName;
            SetButtonType(NSButtonType.Radio);
        }

        public string GroupName { get; }

        public new string Title
        {
            get => base.Title;
            set
            {
                base.Title = value;
                gk.FitWidth(this);
            }
        }

        public void A(bool on) => State = on ? NSCellStateValue.On : NSCellStateValue.Off;

        public bool B() => State == NSCellStateValue.On;

        public void A(Action<hW> changed) => Activated += (sender, e) => changed(this);

        public void A(web_color color) => ContentTintColor = gk.Color(color);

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
    /// A check box; A(handler) is told when the user clicks it.
    /// </summary>
    public class hv : NSButton, gL, gl
    {
        Action<gL> focused;
        Action<gL> blurred;

        public hv()
        {
            SetButtonType(NSButtonType.Switch);
        }

        public new string Title
        {
            get => base.Title;
            set
            {
                base.Title = value;
                gk.FitWidth(this);
            }
        }

        public void A(bool on) => State = on ? NSCellStateValue.On : NSCellStateValue.Off;

        public bool a() => State == NSCellStateValue.On;

        public void A(Action<hv> changed) => Activated += (sender, e) => changed(this);

        public void A(web_color color) => ContentTintColor = gk.Color(color);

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
    /// A push button; A(handler) is told when it is pressed.
    /// </summary>
    public class hV : NSButton, gL
    {
        Action<gL> focused;
        Action<gL> blurred;

        public hV()
        {
            BezelStyle = NSBezelStyle.Rounded;
        }

        public new string Title
        {
            get => base.Title;
            set
            {
                base.Title = value;
                gk.FitWidth(this);
            }
        }

        public void A(Action<hV> pressed) => Activated += (sender, e) => pressed(this);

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
