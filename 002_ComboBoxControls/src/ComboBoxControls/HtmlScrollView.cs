/*
 * Hosts a LiteHtml-rendered page inside an AppKit scroll view and puts native AppKit controls in
 * place of the page's form elements. The constructor wires the HTML container's callbacks (CSS
 * import, image loading, document sizing, anchor clicks, HTML rendering). It also builds a
 * ScriptedPage that drives the document, reads text through the resource provider and calls back
 * into this class to create a native control for each control element. Each control is bound both
 * ways: element events update the native view, and native control events write values back into
 * the element. Bounds and frame notifications keep the HTML viewport matched to the visible
 * region, and Dispose removes those two observers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Seldevel.ScriptedDOMPage;

using AppServices;
using Dialogs;
using LiteHtmlSharp.Mac;
using AppKit;
using Foundation;
using CoreGraphics;

namespace ComboBoxControls
{
    /// <summary>
    /// Owns the scroll view's document view and the native subviews placed over it, and forwards
    /// page state, rendering and script calls to the wrapped ScriptedPage.
    /// </summary>
    public class HtmlScrollView : ScriptedPageView, IDisposable
    {
        /// <summary>
        /// Created once in the constructor; every forwarding accessor below depends on it being
        /// set.
        /// </summary>
        ScriptedPage scriptedPage;
        public ScriptHandler GetScriptHandler() => scriptedPage.GetScriptHandler();
        public void SetScriptHandler(ScriptHandler handler) => scriptedPage.SetScriptHandler(handler);
        public ScriptedPage GetScriptedPage() => scriptedPage;

        /// <summary>
        /// Document view of the scroll view; native controls are added as its subviews, so they
        /// scroll with the HTML.
        /// </summary>
        private LiteHtmlNSView htmlView;
        private NSScrollView scrollView;
        private PageRadioGroups radioGroups;
        private ResourceProvider resources;
        /// <summary>
        /// Tokens returned by NSNotificationCenter; Dispose needs them to unregister the two
        /// observers.
        /// </summary>
        private NSObject boundsObserver;
        private NSObject frameObserver;

        private bool disposed = false;

        public bool IsFeatureEnabled() => CheckFeatureEnabled();

        bool CheckFeatureEnabled() => AppHost.FeatureEnabled;

        /// <summary>
        /// Three lookups filled together in BindControl: by LiteHtml tag ident, from control to
        /// element, and from element to control.
        /// </summary>
        private Dictionary<int, IPageControl> controlsByTag = new Dictionary<int, IPageControl>();
        private Dictionary<IPageControl, ControlHtmlElement> elementsByControl = new Dictionary<IPageControl, ControlHtmlElement>();
        private Dictionary<ControlHtmlElement, IPageControl> controlsByElement = new Dictionary<ControlHtmlElement, IPageControl>();

        public HtmlScrollView(NSScrollView container, ResourceProvider resourceProvider, string css)
        {
            resources = resourceProvider;

            scrollView = container;
            // Starts at the container's visible size; OnDocumentSizeKnown resizes it once the
            // document height is known.
            htmlView = new LiteHtmlNSView(new CGRect(new CGPoint(0, 0), container.ContentSize), css);

            htmlView.LiteHtmlContainer.ImportCssRequest = ImportCss;
            htmlView.LiteHtmlContainer.LoadImageCallback = LoadImage;
            htmlView.LiteHtmlContainer.DocumentSizeKnown += OnDocumentSizeKnown;
            htmlView.LiteHtmlContainer.AnchorClicked += OnAnchorClicked;
            htmlView.LiteHtmlContainer.RenderHtmlRequested += RenderHtml;

            scrollView.DocumentView = htmlView;
            scrollView.AutohidesScrollers = true;
            scrollView.HasHorizontalScroller = true;
            scrollView.HasVerticalScroller = true;
            // Without this the clip view posts no bounds notifications, so the observer on the
            // next line would never run when the user scrolls.
            scrollView.ContentView.PostsBoundsChangedNotifications = true;
            // Registered on the content (clip) view, whose bounds origin moves when scrolling, so
            // every scroll refreshes the viewport.
            boundsObserver = NSNotificationCenter.DefaultCenter.AddObserver(NSView.BoundsChangedNotification, OnContentBoundsChanged, scrollView.ContentView);
            // Watches the scroll view itself, so resizing the window also refreshes the viewport.
            frameObserver = NSNotificationCenter.DefaultCenter.AddObserver(NSView.FrameChangedNotification, OnFrameChanged, scrollView);

            // Script-driven callbacks are marshalled through the host's main-thread invoker,
            // because AppKit views may only be touched on the main thread.
            scriptedPage = new ScriptedPage(htmlView.LiteHtmlContainer, new MainThreadInvoker(AppHost.GetShared().InvokeOnMainThread), new Type[0]);
            scriptedPage.SetTextLoader(LoadResourceText);
            scriptedPage.SetControlFactory(CreateControl);
            // Closing the page asks the host for a page action with a null argument.
            scriptedPage.SetCloseHandler(() => AppHost.RequestPageAction(null));
            scriptedPage.SetTestHubHandler(TestMagnetoConfiguration);
            scriptedPage.SetTestAgentHandler(TestSentinelConfiguration);
            // Both host-action events share one handler, so they trigger the same host request.
            scriptedPage.HostActionRequested += OnHostActionRequested;
            scriptedPage.OtherHostActionRequested += OnHostActionRequested;
            scriptedPage.AutoSentinelConfigRequested += OpenAutoSentinelConfig;

            radioGroups = new PageRadioGroups();
        }

        void OnHostActionRequested()
        {
             AppHost.GetShared().RequestHostAction();
        }

        /// <summary>
        /// An exception escaping an async void method cannot be awaited or caught by its caller, so
        /// each of these async handlers routes failures to the shared exception handler itself.
        /// </summary>
        async void TestMagnetoConfiguration(string configuration)
        {
            try
            {
                var result = await AppHost.GetHubs().TestMagnetoConfiguration(configuration);
                AlertService.ShowMessage(result);
            }
            catch (Exception ex)
            {
                ExceptionWrapper.GetHandler().Handle(ex);
            }
        }

        async void TestSentinelConfiguration()
        {
            try
            {

                var result = await AppHost.GetHubs().TestSentinelConfiguration();
                AlertService.ShowMessage(result);
            }
            catch (Exception ex)
            {
                ExceptionWrapper.GetHandler().Handle(ex);
            }
        }

        async void OpenAutoSentinelConfig()
        {
            try
            {
                string link = await AppHost.GetHubs().GetAutoSentinelConfigLink();
                // The link is fetched first, then shown in a confirmation prompt; it is only
                // opened if the user confirms, and declining does nothing.
                ConfirmationResult answer = await ConfirmationPrompt.ShowAsync(Resources.Strings.gB(), Resources.Strings.gb, Resources.Strings.K, null, link);
                if (answer.IsConfirmed())
                {
                    LinkOpener.Open(link);
                }
            }
            catch (Exception ex)
            {
                ExceptionWrapper.GetHandler().Handle(ex);
            }
        }

        public void FocusFirstResponder()
        {
            // Subviews are in the order BindControl added them, so this picks the earliest bound
            // control that can take focus; with none, nothing happens.
            NSView firstResponder = htmlView.Subviews.FirstOrDefault(view => view.AcceptsFirstResponder());
            if (firstResponder != null)
            {
                // The focus change is scheduled on the run loop instead of run at once, so it
                // happens after the current event has finished processing.
                NSTimer.CreateScheduledTimer(TimeSpan.FromMilliseconds(1), timer =>
                {
                    firstResponder.BecomeFirstResponder();
                });
            }
        }

        public PageState GetPageState() => scriptedPage.GetState();
        public void SetPageState(PageState state) => scriptedPage.SetState(state);

        public LiteHtmlSharp.Container GetContainer() => scriptedPage.GetContainer();

        public void RenderPage() => scriptedPage.Render();

        public void ExecuteScript(string script) => scriptedPage.ExecuteScript(script);

        private void RenderHtml(string html)
        {
            htmlView.LoadHtml(html);
        }

        private void OnDocumentSizeKnown(LiteHtmlSharp.LiteHtmlSize size)
        {
            // Width follows the visible clip view and height follows the document; for an 800-wide
            // clip view and a 1200-tall document the frame becomes 800×1200, and the vertical
            // scroller appears.
            htmlView.SetFrameSize(new CGSize(scrollView.ContentView.Bounds.Width, size.Height));
            // The viewport is the visible rectangle: the clip view's scroll origin plus its frame
            // size.
            htmlView.SetViewport(new CGRect(scrollView.ContentView.Bounds.Location, scrollView.ContentView.Frame.Size));
            // Controls are positioned only after the frame and viewport reflect the new layout.
            scriptedPage.PlaceControls();
        }

        private void OnFrameChanged(NSNotification notification)
        {
            // Same viewport computation as after a size change, repeated whenever the scroll
            // view's frame changes.
            htmlView.SetViewport(new CGRect(scrollView.ContentView.Bounds.Location, scrollView.ContentView.Frame.Size));
        }

        private void OnContentBoundsChanged(NSNotification notification)
        {
            // Runs on each scroll step, moving the viewport origin to the new clip view bounds.
            htmlView.SetViewport(new CGRect(scrollView.ContentView.Bounds.Location, scrollView.ContentView.Frame.Size));
        }

        private void OnAnchorClicked(string url)
        {
            // Only URLs starting with the prefix from Resources.Strings.BG() (case-insensitive)
            // are opened in the workspace; any other anchor click is ignored.
            if (url.StartsWith(Resources.Strings.BG(), StringComparison.OrdinalIgnoreCase))
            {
                NSWorkspace.SharedWorkspace.OpenUrl(new NSUrl(url));
            }
        }

        private LiteHtmlSharp.CoreGraphics.ImageHolder LoadImage(string path)
        {
            // The stream is disposed when the method returns; its data has already been copied
            // into the NSImage by then.
            using var stream = resources.OpenStream(path);
            NSImage image = new NSImage(NSData.FromStream(stream));
            CGRect rect = new CGRect(new CGPoint(0, 0), image.Size);
            // The rectangle covers the whole image, so the CGImage is taken at the image's full
            // size, which is also reported as Size.
            CGImage cgImage = image.AsCGImage(ref rect, null, null);
            return new LiteHtmlSharp.CoreGraphics.ImageHolder()
            {
                Image = cgImage,
                Size = image.Size
            };
        }

        /// <summary>
        /// Radio is tested before the more general checkable case, so a radio element that is also
        /// checkable still becomes a radio button. An element matching none of these types gets no
        /// native control.
        /// </summary>
        private void CreateControl(ControlHtmlElement element)
        {
            if (element is TextBoxControlHtmlElement)
            {
                CreateTextBox(element as TextBoxControlHtmlElement);
            }
            else if (element is RadioControlHtmlElement)
            {
                CreateRadioButton(element as RadioControlHtmlElement);
            }
            else if (element is CheckableControlHtmlElement)
            {
                CreateCheckBox(element as CheckableControlHtmlElement);
            }
            else if (element is ButtonControlHtmlElement)
            {
                CreateButton(element as ButtonControlHtmlElement);
            }
            else if (element is SelectControlHtmlElement)
            {
                CreateSelect(element as SelectControlHtmlElement);
            }
            else if (element is RangeControlHtmlElement)
            {
                CreateSlider(element as RangeControlHtmlElement);
            }
        }

        /// <summary>
        /// Registers the pair in all three maps, adds the view over the HTML, and subscribes both
        /// directions of synchronization, then applies the element's current size, enabled state
        /// and tooltip.
        /// </summary>
        private void BindControl(IPageControl control, ControlHtmlElement element)
        {
            // Keyed by tag ident, so a second element with the same ident replaces the earlier
            // entry.
            controlsByTag[element.LiteHtmlTagIdent] = control;
            elementsByControl[control] = element;
            controlsByElement[element] = control;

            htmlView.AddSubview(control.GetView());

            {
                void OnPositionChanged(ControlHtmlElement sender, ControlElementPosition position)
                {
                    PageControlHelper.SetPosition(control, position.X, position.Y);
                }
                element.RenderedPositionChanged += OnPositionChanged;
            }

            {
                void OnSizeChanged(ControlHtmlElement sender, ControlElementSize size)
                {
                    // A width of zero or less leaves the control's current width unchanged and
                    // only applies the height.
                    if (size.Width > 0)
                    {
                        PageControlHelper.SetSize(control, size.Width, size.Height);
                    }
                    else
                    {
                        PageControlHelper.SetHeight(control, size.Height);
                    }
                }
                element.SizeChanged += OnSizeChanged;
            }

            // Shared by OnGainedFocus and OnControlFocused. When the native control gains focus,
            // element.Focus() raises GainedFocus, and the flag stops that from calling
            // MakeFirstResponder again on the same view.
            bool isFocusing = false;
            {
                void OnGainedFocus(ControlHtmlElement sender)
                {
                    if (isFocusing)
                    {
                        return;
                    }
                    control.GetView().Window.MakeFirstResponder(control.GetView());
                }
                element.GainedFocus += OnGainedFocus;
            }

            {
                void OnDisabledChanged(ControlHtmlElement sender)
                {
                    // Keeps the native view's enabled state the inverse of the element's disabled
                    // flag.
                    control.GetView().Enabled = !sender.IsDisabled;
                }
                element.IsDisabledStateChanged += OnDisabledChanged;
            }

            {
                void OnRemovedFromDom(ControlHtmlElement sender)
                {
                    IPageControl existing;
                    // The sender is looked up in the element-to-control map. A hit removes the
                    // view from the HTML view and drops the tag entry; a miss throws.
                    if (controlsByElement.TryGetValue(sender, out existing))
                    {
                        existing.GetView().RemoveFromSuperview();
                        // Only the tag map entry is removed here; the element and control maps
                        // keep their entries.
                        controlsByTag.Remove(element.LiteHtmlTagIdent);
                    }
                    else
                    {
                        throw new Exception(Resources.Strings.gC());
                    }
                }
                element.RemovedFromDom += OnRemovedFromDom;
            }

            {
                void OnControlFocused(IPageControl sender)
                {
                    // Set before Focus() and cleared in finally, so an exception from Focus()
                    // cannot leave the flag stuck and block later focus requests.
                    isFocusing = true;
                    try
                    {
                        element.Focus();
                    }
                    finally
                    {
                        isFocusing = false;
                    }
                }
                control.AddFocusedHandler(OnControlFocused);
            }
            {
                void OnControlBlurred(IPageControl sender)
                {
                    element.Blur();
                }
                control.AddBlurredHandler(OnControlBlurred);
            }

            // Initial state is applied after all handlers are attached; an empty or missing title
            // gives no tooltip instead of an empty one.
            PageControlHelper.SetSize(control, element.Size.Width, element.Size.Height);
            PageControlHelper.SetEnabled(control, !element.IsDisabled);
            PageControlHelper.SetToolTip(control, string.IsNullOrEmpty(element.HtmlElement.Title) ? null : element.HtmlElement.Title);
            {
                void OnAttributeChanged(ControlHtmlElement sender, AngleSharp.Html.Dom.IHtmlElement htmlElement, string attributeName)
                {
                    // Only a change to the attribute named by Resources.Strings.gc() refreshes the
                    // tooltip, which is reread from the element's Title.
                    if (attributeName == Resources.Strings.gc())
                    {
                        PageControlHelper.SetToolTip(control, string.IsNullOrEmpty(htmlElement.Title) ? null : htmlElement.Title);
                    }
                }
                element.AttributeChanged += OnAttributeChanged;
            }
        }

        private void CreateTextBox(TextBoxControlHtmlElement element)
        {
            // An input type equal to Resources.Strings.ca() gets a secure text field; every other
            // text element gets a plain text field.
            if (element.InputType == Resources.Strings.ca())
            {
                PageSecureTextField textBox = new PageSecureTextField();
                BindControl(textBox, element);
                void OnTextChanged(TextBoxControlHtmlElement sender, string text)
                {
                    // The value is compared first, so a text change that already matches the field
                    // does not reassign it.
                    if (textBox.StringValue != text)
                    {
                        textBox.StringValue = text ?? string.Empty;
                    }
                }
                element.TextChanged += OnTextChanged;
                // The element's text is updated only when the field reports entry, not on every
                // keystroke.
                textBox.AddEnteredHandler(sender =>
                    {
                        element.Text = textBox.StringValue;
                    }
                );
            }
            else
            {
                // The flag passed is the inverse of IsTextArea.
                PageTextField textBox = new PageTextField(!element.IsTextArea);
                BindControl(textBox, element);
                {
                    void OnTextChanged(TextBoxControlHtmlElement sender, string text)
                    {
                        textBox.StringValue = text ?? string.Empty;
                    }
                    element.TextChanged += OnTextChanged;
                }
                {
                    void OnPlaceholderChanged(TextBoxControlHtmlElement sender, string placeholder)
                    {
                        textBox.PlaceholderString = placeholder ?? string.Empty;
                    }
                    element.PlaceHolderChanged += OnPlaceholderChanged;
                }
                textBox.AddEnteredHandler(sender =>
                    {
                        element.Text = textBox.StringValue;
                    }
                );


                // The background is drawn with the system text colours so the field stays opaque
                // over the rendered HTML.
                textBox.DrawsBackground = true;
                textBox.AlphaValue = 1;
                textBox.BackgroundColor = NSColor.TextBackground;
                textBox.TextColor = NSColor.Text;
                textBox.StringValue = element.Text ?? string.Empty;
                textBox.PlaceholderString = element.Placeholder ?? string.Empty;
            }
        }

        private void CreateRadioButton(RadioControlHtmlElement element)
        {
            // The group name is given at construction; radioGroups below keeps track of the
            // buttons.
            PageRadioButton radio = new PageRadioButton(element.GroupName);
            BindControl(radio, element);
            {
                void OnCheckedChanged(CheckableControlHtmlElement sender)
                {
                    radio.SetChecked(sender.IsChecked);
                }
                element.IsCheckedStateChanged += OnCheckedChanged;
            }
            radio.AddChangedHandler(sender =>
                {
                    element.IsChecked = radio.IsChecked();
                }
            );
            // Added to the shared group collection only after its handlers are attached.
            radioGroups.Add(radio);
            radio.SetChecked(element.IsChecked);
            // The label comes from the attribute named by Resources.Strings.cB().
            radio.Title = element.HtmlElement.GetAttribute(Resources.Strings.cB());

            {
                void OnAttributeChanged(ControlHtmlElement sender, AngleSharp.Html.Dom.IHtmlElement htmlElement, string attributeName)
                {
                    // A change to the gD() attribute rereads the label; a change to the gd()
                    // attribute copies the DOM input's checked state onto the element, so the
                    // element's own checked-state event carries it on.
                    if (attributeName == Resources.Strings.gD())
                    {
                        radio.Title = htmlElement.GetAttribute(Resources.Strings.cB());
                    }
                    else if (attributeName == Resources.Strings.gd())
                    {
                        (sender as RadioControlHtmlElement).IsChecked = (htmlElement as AngleSharp.Html.Dom.IHtmlInputElement).IsChecked;
                    }
                }
                element.AttributeChanged += OnAttributeChanged;
            }


            ApplyDefaultFont(element, radio);
        }

        private void CreateCheckBox(CheckableControlHtmlElement element)
        {
            PageCheckBox checkBox = new PageCheckBox();
            BindControl(checkBox, element);
            {
                void OnCheckedChanged(CheckableControlHtmlElement sender)
                {
                    checkBox.SetChecked(sender.IsChecked);
                }
                element.IsCheckedStateChanged += OnCheckedChanged;
            }
            // User toggles are written back to the element; element changes come back through
            // OnCheckedChanged.
            checkBox.AddChangedHandler(sender =>
                {
                    element.IsChecked = checkBox.IsChecked();
                }
            );
            checkBox.SetChecked(element.IsChecked);
            // Initial title falls back to an empty string when the attribute is absent.
            checkBox.Title = element.HtmlElement.GetAttribute(Resources.Strings.cB()) ?? string.Empty;
            {
                void OnAttributeChanged(ControlHtmlElement sender, AngleSharp.Html.Dom.IHtmlElement htmlElement, string attributeName)
                {
                    if (attributeName == Resources.Strings.gD())
                    {
                        checkBox.Title = htmlElement.GetAttribute(Resources.Strings.cB());
                    }
                }
                element.AttributeChanged += OnAttributeChanged;
            }
            ApplyDefaultFont(element, checkBox);
        }

        private void CreateButton(ButtonControlHtmlElement element)
        {
            PagePushButton button = new PagePushButton();
            BindControl(button, element);
            {
                void OnValueChanged(ControlHtmlElement sender, string value)
                {
                    button.Title = value;
                }
                element.ValueChanged += OnValueChanged;
            }
            // Pressing the native button forwards a click to the element, and the page handles it
            // from there.
            button.AddPressedHandler(sender =>
                {
                    element.Click();
                }
            );
            // The button caption is the element's value, kept current by OnValueChanged.
            button.Title = element.Value;
        }

        private void CreateSelect(SelectControlHtmlElement element)
        {
            PageComboBox comboBox = new PageComboBox();
            BindControl(comboBox, element);
            
            // The old options are removed, the options are added in document order, and then the
            // selected index and editability are applied.
            Action refreshOptions = () =>
            {
                List<SelectOption> options = element.GetOptions();

                comboBox.RemoveAll();
                foreach (var option in options)
                {
                    comboBox.AddOption(option.Text, option.Value, option.Selected);
                }
                comboBox.SelectItem(element.SelectedOptionIndex);
                comboBox.Editable = element.IsEditable;
            };
            {
                void OnOptionsChanged(SelectControlHtmlElement sender)
                {
                    refreshOptions();
                }
                element.OptionsChanged += OnOptionsChanged;
            }
            {
                void OnSelectedIndexChanged(SelectControlHtmlElement sender)
                {
                    comboBox.SelectItem(element.SelectedOptionIndex);
                }
                element.SelectedIndexChanged += OnSelectedIndexChanged;
            }
            // Options are loaded now only if the element already has any; later additions arrive
            // through OptionsChanged.
            if (element.OptionCount > 0)
            {
                refreshOptions();
            }
            comboBox.SelectionChanged += (sender, args) =>
                {
                    // The native index is cast to int and stored as the element's selected option
                    // index.
                    element.SelectedOptionIndex = (int)comboBox.SelectedIndex;
                    // For an editable select the typed or chosen text is also copied back into the
                    // element.
                    if (element.IsEditable)
                    {
                        element.Text = comboBox.StringValue;
                    }
                };
            comboBox.AddEnteredHandler(sender =>
                {
                    element.Text = comboBox.StringValue;
                }
            );
            {
                void OnTextChanged(SelectControlHtmlElement sender, string text)
                {
                    comboBox.StringValue = text ?? string.Empty;
                }
                element.TextChanged += OnTextChanged;
            }
            // Selection, editability and text are applied last, whether or not the option list was
            // loaded above; a null text becomes empty.
            comboBox.SelectItem(element.SelectedOptionIndex);
            comboBox.Editable = element.IsEditable;
            comboBox.StringValue = element.Text ?? string.Empty;
        }

        private void CreateSlider(RangeControlHtmlElement element)
        {
            PageSlider slider = new PageSlider();
            BindControl(slider, element);
            {
                void OnValueChanged(RangeControlHtmlElement sender, float value)
                {
                    slider.DoubleValue = value;
                }
                element.ValueChanged += OnValueChanged;
            }
            {
                void OnMinChanged(RangeControlHtmlElement sender, float value)
                {
                    slider.MinValue = value;
                }
                element.MinChanged += OnMinChanged;
            }
            {
                void OnMaxChanged(RangeControlHtmlElement sender, float value)
                {
                    slider.MaxValue = value;
                }
                element.MaxChanged += OnMaxChanged;
            }
            {
                void OnStepChanged(RangeControlHtmlElement sender, float value)
                {
                    // The element's step is applied as the slider's alternate increment.
                    slider.AltIncrementValue = value;
                }
                element.StepChanged += OnStepChanged;
            }
            // The range is set before the value, so the value is applied against the element's
            // current bounds.
            slider.MinValue = element.Min;
            slider.MaxValue = element.Max;
            slider.AltIncrementValue = element.Step;
            slider.DoubleValue = element.Value;
            slider.TickMarkPosition = NSTickMarkPosition.Below;
            slider.AddMovedHandler(sender =>
                {
                    // Moving the slider writes its float value back into the element.
                    element.Value = slider.FloatValue;
                }
            );
        }

        private void ApplyDefaultFont(ControlHtmlElement element, IStyledPageControl target)
        {
            // The cast requires the element's container to be a CGContainer; any other container
            // type makes this method throw InvalidCastException.
            LiteHtmlSharp.CoreGraphics.CGContainer container = (LiteHtmlSharp.CoreGraphics.CGContainer)element.LiteHtmlContainer;
            int fontSize = container.DefaultFontSize;
            string fontName = container.DefaultFontName;
            LiteHtmlSharp.web_color fontColor = container.DefaultFontColor;
            // Font name, size and colour are taken from the container's defaults, so these labels
            // match the surrounding HTML text.
            target.Font = NSFont.FromFontName(fontName, fontSize);
            target.SetColor(fontColor);
        }

        public void Dispose()
        {
            // The flag makes repeated calls harmless; only the two notification observers are
            // released here.
            if (!disposed)
            {
                disposed = true;
                NSNotificationCenter.DefaultCenter.RemoveObserver(frameObserver);
                NSNotificationCenter.DefaultCenter.RemoveObserver(boundsObserver);
            }
        }

        /// <summary>
        /// The base URL is not used; CSS imports are resolved by the resource provider from the URL
        /// alone, as page text loads are.
        /// </summary>
        private string ImportCss(string url, string baseUrl) => resources.ReadText(url);
        private string LoadResourceText(string path) => resources.ReadText(path);
    }
}
