/*
 * Tests an item combo box whose rows carry a display name and a hub address, built over the shared
 * hub configuration. They check four things: the pop-up lists the names, and selecting by hub
 * address sets index and text without calling the selection handler. User selections call that
 * handler once per real change. Empty, unconfigured or unlisted addresses fall back as described.
 */
using System.Collections.Generic;
using AppServices;
using ComboBoxControls;
using Xunit;

namespace Tests.ComboBoxControls
{
    [Collection("ComboBoxControls")]
    public class ItemComboBoxTests
    {
        /// <summary>
        /// The configured addresses are 9001, 9002 and 9009, while the rows hold 9001, 9002 and
        /// 9003, so 9003 is listed but unconfigured and 9009 is configured but unlisted.
        /// </summary>
        static ItemComboBox NewBox()
        {
            AppHost.GetHubs().SetConfiguration("http://127.0.0.1:9001", "one");
            AppHost.GetHubs().SetConfiguration("http://127.0.0.1:9002", "two");
            AppHost.GetHubs().SetConfiguration("http://127.0.0.1:9009", "configured, not listed");
            return new ItemComboBox(new List<ComboItem>
            {
                new ComboItem("One", "http://127.0.0.1:9001"),
                new ComboItem("Two", "http://127.0.0.1:9002"),
                new ComboItem("Three", "http://127.0.0.1:9003")
            });
        }

        [Fact]
        public void ShowsNamesSelectsByHubAndRaisesEachUserChangeOnce()
        {
            var box = NewBox();
            var changes = new List<string>();
            int openings = 0;
            box.AddSelectionChangedHandler(item => changes.Add(item.Name));
            box.AddOpeningHandler(() => openings++);

            // PopUp both returns the row names in list order and raises the opening handler once.
            Assert.Equal(new[] { "One", "Two", "Three" }, box.PopUp());
            Assert.Equal(1, openings);

            // Selecting by address is not a user change: it lands on row 1 with text "Two" while
            // the change list stays empty.
            box.SelectByName("http://127.0.0.1:9002");
            Assert.Equal(1, (int)box.SelectedIndex);
            Assert.Equal("Two", box.StringValue);
            Assert.Empty(changes);

            // Row 2 picked twice records one change, then row 0 records another, so the handler
            // saw "Three" then "One".
            box.SelectItem(2);
            box.SelectItem(2);
            box.SelectItem(0);
            Assert.Equal(new[] { "Three", "One" }, changes);
        }

        /// <summary>
        /// An empty address and the listed but unconfigured 9003 both fall to row 0 "One"; the
        /// configured but unlisted 9009 clears the selection to -1 and shows the fallback text "M".
        /// </summary>
        [Theory]
        [InlineData("", 0, "One")]
        [InlineData("http://127.0.0.1:9003", 0, "One")]
        [InlineData("http://127.0.0.1:9009", -1, "M")]
        public void EmptyOrUnconfiguredNameTakesFirstRowAndUnlistedShowsFallback(string hub, int row, string text)
        {
            var box = NewBox();
            // Starting from row 1 shows that selecting by address replaces an earlier selection
            // rather than keeping it.
            box.SelectItem(1);

            box.SelectByName(hub);

            Assert.Equal(row, (int)box.SelectedIndex);
            Assert.Equal(text, box.StringValue);

            // With no rows, every case ends at index -1 with text "M", including the empty
            // address.
            var empty = new ItemComboBox(new List<ComboItem>());
            empty.SelectByName(hub);
            Assert.Equal((-1, "M"), ((int)empty.SelectedIndex, empty.StringValue));
        }
    }
}
