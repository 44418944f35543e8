/*
 * Top-level statements drive each control in turn and print what it reports. The steps share one
 * window: the combo box and the scroll view are added to its content view, and the dialog attaches
 * to it as a sheet. Handlers are registered before the calls that fire them, so their output
 * appears in sequence. Temporary folders hold the files that the migration prompt and the page
 * read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AppKit;
using AppServices;
using ComboBoxControls;
using CoreGraphics;
using Dialogs;
using LiteHtmlSharp.CoreGraphics;
using Seldevel.ScriptedDOMPage;

// Runs the controls library on the stand-ins: a window with the item combo box, a dialog as a
// sheet, the database move prompt and a scripted page, printing what each does.
var window = new NSWindow(new CGRect(0, 0, 640, 480), NSWindowStyle.Titled);
// Gives the window a content view that later AddSubview calls can target.
window.ContentView = new NSView();
window.MakeKeyAndOrderFront(null);

// The item combo box.
AppHost.GetHubs().SetConfiguration("http://127.0.0.1:8001", "http://127.0.0.1:8001");
// These two addresses are the values of the two combo items below.
AppHost.GetHubs().SetConfiguration("http://127.0.0.1:8002", "http://127.0.0.1:8002");
var combo = new ItemComboBox(new List<ComboItem> { new ComboItem("First hub", "http://127.0.0.1:8001"), new ComboItem("Second hub", "http://127.0.0.1:8002") });
window.ContentView.AddSubview(combo);
// Both handlers are attached before PopUp and the selections, so those calls print through them.
combo.AddOpeningHandler(() => Console.WriteLine("the list opens"));
combo.AddSelectionChangedHandler(item => Console.WriteLine("selection changed to " + item.Name));
Console.WriteLine("rows: " + string.Join(", ", combo.PopUp()));
combo.SelectByName("http://127.0.0.1:8002");
// SelectedIndex and StringValue show which row the lookup matched and what text the box now
// displays.
Console.WriteLine("SelectByName picks row " + combo.SelectedIndex + ", showing " + combo.StringValue);
combo.SelectItem(0);

// A dialog as a sheet on the window, with two buttons.
var body = new NSView(new CGRect(0, 0, 320, 120));
var dialog = new ModalDialog(window, body, "example");
dialog.AddClosedHandler((sender, e) => Console.WriteLine("dialog closed"));
// Cancel closes the dialog itself, while OK only prints.
dialog.SetButtons(new List<ButtonModel> { new ButtonModel("Cancel", dialog.Close), new ButtonModel("OK", () => Console.WriteLine("OK pressed")) });
dialog.ShowSheet();
Console.WriteLine("sheet on the window: " + (window.AttachedSheet != null));
// The buttons are not children of body but of its superview, which exists only once the sheet is
// shown.
var buttons = body.Superview.Subviews.OfType<NSButton>().ToList();
buttons.ForEach(b => Console.WriteLine("button " + b.Title + " at " + b.Frame));
// Clicks OK first, then Cancel, which closes the sheet through dialog.Close.
buttons[1].PerformClick(null);
buttons[0].PerformClick(null);
dialog.Close();
Console.WriteLine("sheet on the window after closing: " + (window.AttachedSheet != null));

// The old database is moved after the user has looked at the help page.
PathProvider.DataFolder = Directory.CreateTempSubdirectory("controls-example").FullName;
// Creates the old database file so the migration has something to move.
File.WriteAllText(Path.Combine(PathProvider.DataFolder, Resources.Strings.Dd), "old database");
var answers = new Queue<string>(new[] { Resources.Strings.Hg, Resources.Strings.gb });
AlertService.Shown += alert =>
{
    // Answers come from the queue in order, Hg then gb; any further prompt gets its first button.
    string answer = answers.Count > 0 ? answers.Dequeue() : alert.Buttons[0];
    Console.WriteLine("prompt \"" + alert.Message + "\" answered with " + answer);
    alert.Answer(answer);
};
// The Shown handler must already be attached here, because this await finishes only after each
// prompt is answered.
bool kept = await UpgradeHelper.PromptMigrationAsync();
Console.WriteLine("old database kept: " + kept + ", new one present: " + File.Exists(Path.Combine(PathProvider.DataFolder, Resources.Strings.DE)));
Console.WriteLine("opened: " + string.Join(", ", NSWorkspace.SharedWorkspace.OpenedUrls));

// A scripted page with native controls, its style sheet and image read from a folder.
string folder = Directory.CreateTempSubdirectory("controls-page").FullName;
File.WriteAllText(Path.Combine(folder, "page.css"), "body { margin: 4px }");
// The page's img element asks the resource provider for this file by name.
File.WriteAllBytes(Path.Combine(folder, "logo.png"), new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 48, 0, 0, 0, 32 });
var scroll = new NSScrollView(new CGRect(0, 0, 400, 300));
window.ContentView.AddSubview(scroll);
// The folder-based provider resolves page.css and logo.png, and the string is a base style sheet
// applied under the page's own.
var view = new HtmlScrollView(scroll, new ResourceProvider(folder), "body { font-size: 13px }");
view.SetPageState(new PageState("<html><head><link rel=\"stylesheet\" href=\"page.css\"></head><body><img src=\"logo.png\">"
    + "<input id=\"name\" value=\"Ann\"><input id=\"ok\" type=\"checkbox\" onchange=\"document.getElementById('name').value = 'checked: ' + this.checked\"><input type=\"radio\" name=\"g\" checked><input type=\"radio\" name=\"g\">"
    + "<button onclick=\"document.getElementById('name').value = 'clicked'\">Go</button>"
    + "<select><option>One</option><option selected>Two</option></select><input type=\"range\" max=\"10\" value=\"4\"><div id=\"more\"></div></body></html>"));
// The indices used below assume page order: 0 the name field, 1 the check box, 2 and 3 the radios,
// 4 the Go button.
var controls = scroll.DocumentView.Subviews.OfType<NSControl>().ToList();
// A slider reports its numeric value; every other control reports its text.
controls.ForEach(c => Console.WriteLine("control " + c.GetType().Name + " at " + c.Frame + ": " + (c is NSSlider ? c.DoubleValue.ToString() : c.StringValue)));
// The script checks the box, disables the field and injects a new input into the empty div.
view.ExecuteScript("document.getElementById('ok').checked = true; document.getElementById('name').disabled = true;"
    + " document.getElementById('more').innerHTML = '<input id=\"extra\" value=\"added\">';");
// Last() picks the input the script added, since it comes after every original control.
Console.WriteLine("after the script the check box is " + ((NSButton)controls[1]).State + ", the text field enabled: " + controls[0].Enabled
    + ", new control: " + scroll.DocumentView.Subviews.OfType<NSControl>().Last().StringValue);
controls[1].PerformClick(null);
Console.WriteLine("after a click the check box's onchange wrote " + controls[0].StringValue);
// Index 4 is the Go button, whose onclick writes "clicked" into the name field.
controls[4].PerformClick(null);
Console.WriteLine("after the button the text field shows " + controls[0].StringValue);
// The cast exposes the container's anchor handling, imported style sheets and loaded images.
var container = (CGContainer)view.GetContainer();
container.OnAnchorClick("https://127.0.0.1/help");
// A second scheme is tried, so the printed list shows which links were passed on to the workspace.
container.OnAnchorClick("ftp://127.0.0.1/file");
Console.WriteLine("style sheets: " + string.Join(" ", container.ImportedCss) + "; image: " + container.Images["logo.png"].Size.Width + " x " + container.Images["logo.png"].Size.Height);
Console.WriteLine("opened: " + string.Join(", ", NSWorkspace.SharedWorkspace.OpenedUrls));
view.Dispose();

// The exception gets a stack trace without being thrown to a caller.
var type = typeof(UpgradeHelper).Assembly.GetTypes().Single(t => t.Name == "OldDatabaseSupportException");
// Needs a parameterless constructor; WithStack is called on that fresh instance and its result is
// cast to Exception.
var exception = (Exception)type.GetMethod("WithStack").Invoke(Activator.CreateInstance(type), null);
// Frame 0 of a StackTrace built from the exception is the method at the top of its recorded trace.
Console.WriteLine("stack trace present: " + (exception.StackTrace != null) + ", top frame: " + new System.Diagnostics.StackTrace(exception).GetFrame(0).GetMethod().Name);
