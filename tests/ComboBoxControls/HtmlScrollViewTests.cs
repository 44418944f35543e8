/*
 * Tests HtmlScrollView against the AppKit stubs: it renders an HTML page as AppKit controls inside
 * an NSScrollView. Each test gets a fresh temp folder holding a stylesheet and an image file, a
 * 400 x 300 scroll view, and a view loaded with the fixed Page markup. Dispose releases the view
 * and deletes the folder. The tests drive the controls through their value setters and
 * PerformClick and run scripts through ExecuteScript. They read results back through GetPageState,
 * the document view's subviews and the container.
 */
using System;
using System.IO;
using System.Linq;
using AppKit;
using AppServices;
using ComboBoxControls;
using CoreGraphics;
using LiteHtmlSharp.CoreGraphics;
using Seldevel.ScriptedDOMPage;
using Xunit;

namespace Tests.ComboBoxControls
{
    /// <summary>
    /// xUnit does not run tests in the same collection in parallel, which matters here because
    /// NSWorkspace and PathProvider hold static state.
    /// </summary>
    [Collection("ComboBoxControls")]
    public class HtmlScrollViewTests : IDisposable
    {
        /// <summary>
        /// Seven form elements in document order: a text input, a checkbox, two radios in group g,
        /// a button, a select with Two preselected, and a range with max 10 and value 4. The
        /// checkbox and button scripts both write into the text input.
        /// </summary>
        const string Page = "<html><head><link rel='stylesheet' href='page.css'></head><body><img src='logo.png'>"
            + "<input id='name' value='Ann'><input id='ok' type='checkbox' onchange=\"document.getElementById('name').value = this.checked\">"
            + "<input id='r1' type='radio' name='g' checked><input id='r2' type='radio' name='g'>"
            + "<button onclick=\"document.getElementById('name').value = 'clicked'\">Go</button>"
            + "<select id='s'><option>One</option><option selected>Two</option></select>"
            + "<input id='rg' type='range' max='10' value='4'></body></html>";

        readonly string folder = Directory.CreateTempSubdirectory("page").FullName;
        readonly NSScrollView scroll = new NSScrollView(new CGRect(0, 0, 400, 300));
        readonly HtmlScrollView view;

        public HtmlScrollViewTests()
        {
            File.WriteAllText(Path.Combine(folder, "page.css"), "p { color: red }");
            // The test further down expects this file to load as a 48 x 32 image.
            File.WriteAllBytes(Path.Combine(folder, "logo.png"), new byte[] { 0x89, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 48, 0, 0, 0, 32 });
            // The provider reads from the temp folder, so page.css and logo.png resolve against
            // it.
            view = new HtmlScrollView(scroll, new ResourceProvider(folder), "");
            view.SetPageState(new PageState(Page));
        }

        public void Dispose()
        {
            view.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// The cast throws if any document view subview is not an NSControl, so every rendered
        /// element must map to a control.
        /// </summary>
        NSControl[] Controls => scroll.DocumentView.Subviews.Cast<NSControl>().ToArray();

        [Fact]
        public void MakesOneControlEachAndKeepsBothInStep()
        {
            var c = Controls;
            // Exactly one control for each element, in document order.
            Assert.Equal(new[] { typeof(PageTextField), typeof(PageCheckBox), typeof(PageRadioButton), typeof(PageRadioButton), typeof(PagePushButton), typeof(PageComboBox), typeof(PageSlider) }, c.Select(x => x.GetType()));
            var (text, check, r1, r2, button, select, slider) = ((PageTextField)c[0], (PageCheckBox)c[1], (PageRadioButton)c[2], (PageRadioButton)c[3], (PagePushButton)c[4], (PageComboBox)c[5], (PageSlider)c[6]);
            // The controls start with the page's values: text Ann, r1 checked, button title Go,
            // select index 1 for Two, and slider 4.
            Assert.Equal(("Ann", true, "Go", 1, 4.0), (text.StringValue, r1.IsChecked(), button.Title, (int)select.SelectedIndex, slider.DoubleValue));
            // The checkbox starts beyond the text field's far edge in Y, so the elements do not
            // overlap.
            Assert.True(c[1].Frame.Y > c[0].Frame.Y + c[0].Frame.Height);

            text.StringValue = "Bob";
            // Text and slider values are set first and then committed with PerformClick. Clicking
            // r2 also unchecks r1, because both belong to group g.
            text.PerformClick(null);
            r2.PerformClick(null);
            select.SelectItem(0);
            slider.DoubleValue = 8;
            slider.PerformClick(null);
            var values = view.GetPageState().Values;
            Assert.Equal(new[] { "Bob", "false", "false", "true", "0", "8" }, new[] { "name", "ok", "r1", "r2", "s", "rg" }.Select(id => values[id]));
            Assert.False(r1.IsChecked());

            // Script changes flow back into the controls: setting checked turns State On, disabled
            // clears Enabled, and the new max attribute raises MaxValue to 20.
            view.ExecuteScript("document.getElementById('ok').checked = true; document.getElementById('name').disabled = true; document.getElementById('rg').setAttribute('max', '20');");
            Assert.Equal((NSCellStateValue.On, false), (check.State, text.Enabled));
            Assert.Equal(20, slider.MaxValue);
            // The checkbox was checked by the script, so the click unchecks it and its onchange
            // writes this.checked, "false", into the text field.
            check.PerformClick(null);
            Assert.Equal("false", text.StringValue);

            button.PerformClick(null);
            Assert.Equal("clicked", text.StringValue);

            // Replacing the select's options rebuilds the popup's items in the new order.
            view.ExecuteScript("document.getElementById('s').innerHTML = '<option>Three</option><option>Two</option>';");
            Assert.Equal(new[] { "Three", "Two" }, select.PopUp());

            // Removing the element from the DOM must also remove its control from the document
            // view.
            view.ExecuteScript("document.getElementById('ok').remove();");
            Assert.DoesNotContain(check, scroll.DocumentView.Subviews);

            // The saved values are copied into a fresh PageState of the same markup. The removed
            // checkbox comes back with it, so index 3 is again r2, which must be checked.
            view.SetPageState(values.Aggregate(new PageState(Page), (state, v) => { state.Values[v.Key] = v.Value; return state; }));
            Assert.Equal(("Bob", true), (Controls[0].StringValue, ((PageRadioButton)Controls[3]).IsChecked()));
        }

        [Fact]
        public void OpensOnlyAllowedLinksAndLoadsResourcesThroughProvider()
        {
            // The view's container is cast to CGContainer to reach its link handler, stylesheets
            // and images.
            var container = (CGContainer)view.GetContainer();
            // Only https links reach NSWorkspace, with the scheme matched ignoring case; the http
            // link must be dropped. The workspace is static and shared by all tests, so only
            // Contains checks are used.
            container.OnAnchorClick("https://127.0.0.1/a");
            container.OnAnchorClick("HTTPS://127.0.0.1/b");
            container.OnAnchorClick("http://127.0.0.1/c");

            var opened = NSWorkspace.SharedWorkspace.OpenedUrls;
            Assert.Contains("https://127.0.0.1/a", opened);
            Assert.Contains("HTTPS://127.0.0.1/b", opened);
            Assert.DoesNotContain("http://127.0.0.1/c", opened);
            // The stylesheet must have been read through the provider exactly once.
            Assert.Equal("p { color: red }", Assert.Single(container.ImportedCss));
            Assert.Equal((48, 32), ((int)container.Images["logo.png"].Image.Width, (int)container.Images["logo.png"].Image.Height));
            // The document view takes the scroll view's 400 width and must be taller than the
            // 32-pixel image.
            Assert.Equal(400, (double)scroll.DocumentView.Frame.Width);
            Assert.True(scroll.DocumentView.Frame.Height > 32);

            // A hub configuration that is no address goes to the error report; an exception that
            // escaped the async void handler would fail this test.
            PathProvider.DataFolder = folder;
            view.ExecuteScript("host.testHub('localhost:9001')");
        }
    }
}
