using System;
using System.Collections.Generic;
using AppKit;
using LiteHtmlSharp;

namespace ComboBoxControls
{
    /// <summary>
    /// A button of a page: its title fits its width, and it tells its handlers when it takes or
    /// loses the focus.
    /// </summary>
    public abstract class FocusButton : NSButton, IPageControl
    {
        Action<IPageControl> focused;
        Action<IPageControl> blurred;

        public new string Title
        {
            get => base.Title;
            set
            {
                base.Title = value;
                PageControlHelper.FitWidth(this);
            }
        }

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
    /// A radio button of a named group; a changed handler is told when the user clicks it.
    /// </summary>
    public class PageRadioButton : FocusButton, IStyledPageControl
    {
        public PageRadioButton(string groupName)
        {
            GroupName = groupName;
            SetButtonType(NSButtonType.Radio);
        }

        public string GroupName { get; }

        public void SetChecked(bool on) => State = on ? NSCellStateValue.On : NSCellStateValue.Off;

        public bool IsChecked() => State == NSCellStateValue.On;

        public void AddChangedHandler(Action<PageRadioButton> changed) => Activated += (sender, e) => changed(this);

        public void SetColor(web_color color) => ContentTintColor = PageControlHelper.Color(color);
    }

    /// <summary>
    /// A check box; a changed handler is told when the user clicks it.
    /// </summary>
    public class PageCheckBox : FocusButton, IStyledPageControl
    {
        public PageCheckBox()
        {
            SetButtonType(NSButtonType.Switch);
        }

        public void SetChecked(bool on) => State = on ? NSCellStateValue.On : NSCellStateValue.Off;

        public bool IsChecked() => State == NSCellStateValue.On;

        public void AddChangedHandler(Action<PageCheckBox> changed) => Activated += (sender, e) => changed(this);

        public void SetColor(web_color color) => ContentTintColor = PageControlHelper.Color(color);
    }

    /// <summary>
    /// A push button; a pressed handler is told when it is pressed.
    /// </summary>
    public class PagePushButton : FocusButton
    {
        public PagePushButton()
        {
            BezelStyle = NSBezelStyle.Rounded;
        }

        public void AddPressedHandler(Action<PagePushButton> pressed) => Activated += (sender, e) => pressed(this);
    }

    /// <summary>
    /// The radio groups of a page: when the user turns a radio on, the others of its group go
    /// off. A radio without a group name stands alone.
    /// </summary>
    public class PageRadioGroups
    {
        readonly Dictionary<string, List<PageRadioButton>> groups = new Dictionary<string, List<PageRadioButton>>();

        public void Add(PageRadioButton radio)
        {
            if (string.IsNullOrEmpty(radio.GroupName))
                return;
            if (!groups.TryGetValue(radio.GroupName, out var group))
                groups[radio.GroupName] = group = new List<PageRadioButton>();
            group.Add(radio);
            radio.AddChangedHandler(sender =>
            {
                if (!sender.IsChecked())
                    return;
                foreach (var other in group)
                {
                    if (other != sender)
                        other.SetChecked(false);
                }
            });
        }
    }
}
