// Stands in for the tablet (no MAUI platform runs here): starts Clock with ID as the platform does, prints
// the screen, and passes on the taps and typing it reads from standard input, one command a line:
//   tab TITLE|N, tap X, type X TEXT, enter X, pick X ITEM|INDEX, toggle X, back, quit
// where X is a control's number, its x:Name, or a button's text.
using System.Reflection;
using ClockWithID;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

// Builds the app from MauiProgram, opens its window as the platform would, prints the page on top,
// then runs one command a line until quit or the end of input, waiting for popups and reprinting
// after each. Only visible views inside layouts, content views and scroll views are shown. Labels
// are printed as text, while entries, pickers, switches and buttons get numbers. The numbers are
// rebuilt on each print, so a number names a control of the last screen shown.
var application = (IApplication)MauiProgram.CreateMauiApp().Services.GetService(typeof(IApplication));
Window window = application.CreateWindow(null);
window.SendActivated();
var controls = new List<View>();
PrintScreen();

string line;
while ((line = Console.ReadLine()) != null)
{
	string[] words = line.Trim().Split(' ', line.StartsWith("type") || line.StartsWith("pick") ? 3 : 2, StringSplitOptions.RemoveEmptyEntries);
	if (words.Length == 0)
		continue;
	Console.WriteLine("> " + line.Trim());
	if (words[0] == "quit")
		break;
	string problem = Run(words);
	if (problem != null)
		Console.WriteLine(problem);
	WaitForPopups();
	PrintScreen();
}

string Run(string[] words)
{
	if (words[0] == "back")
	{
		TopPage().Navigation.PopAsync();
		return null;
	}
	if (words[0] == "tab" && words.Length > 1)
	{
		if (window.Page is not TabbedPage tabs)
			return "No tabs on this screen";
		string wanted = string.Join(' ', words.Skip(1));
		Page tab = int.TryParse(wanted, out int number) && number >= 1 && number <= tabs.Children.Count
			? tabs.Children[number - 1]
			: tabs.Children.FirstOrDefault(t => string.Equals(t.Title, wanted, StringComparison.OrdinalIgnoreCase));
		if (tab == null)
			return "No tab " + wanted;
		tabs.CurrentPage = tab;
		return null;
	}
	if (words.Length < 2)
		return "Unknown command: " + string.Join(' ', words);
	View control = FindControl(words[1]);
	if (control == null)
		return "No control " + words[1];
	string argument = words.Length > 2 ? words[2] : "";
	switch (words[0], control)
	{
		case ("tap", Button button):
			if (!button.IsEnabled)
				return "Button " + button.Text + " is disabled";
			button.SendClicked();
			return null;
		case ("type" or "enter", Entry { IsEnabled: false }):
			return "Entry " + words[1] + " is disabled";
		case ("type", Entry entry):
			entry.Text = argument;
			return null;
		case ("enter", Entry entry):
			entry.SendCompleted();
			return null;
		case ("pick", Picker picker):
			int index = picker.Items.IndexOf(argument);
			if (index < 0 && !(int.TryParse(argument, out index) && index >= 0 && index < picker.Items.Count))
				return "No item " + argument;
			picker.SelectedIndex = index;
			return null;
		case ("toggle", Switch toggle):
			toggle.IsToggled = !toggle.IsToggled;
			return null;
		default:
			return "Can't " + words[0] + " " + words[1];
	}
}

View FindControl(string name)
{
	if (int.TryParse(name, out int number))
		return number >= 1 && number <= controls.Count ? controls[number - 1] : null;
	return controls.FirstOrDefault(c => NameOf(c) == name)
		?? controls.OfType<Button>().FirstOrDefault(b => string.Equals(b.Text, name, StringComparison.OrdinalIgnoreCase));
}

Page TopPage()
{
	Page page = window.Page;
	if (page is TabbedPage tabs)
		page = tabs.CurrentPage;
	if (page is NavigationPage navigation)
		page = navigation.CurrentPage;
	return page;
}

string NameOf(object control) => TopPage().GetType()
	.GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
	.FirstOrDefault(field => ReferenceEquals(field.GetValue(TopPage()), control))?.Name;

void WaitForPopups()
{
	IReadOnlyList<Popup> open = Popup.Open;
	if (open.Count > 0)
		foreach (Label label in Descendants(open[0].Content).OfType<Label>())
			Console.WriteLine("  (" + label.Text + ")");
	for (int waited = 0; Popup.Open.Count > 0 && waited < 600; waited++)
		Thread.Sleep(50);
	Thread.Sleep(50);
}

void PrintScreen()
{
	controls.Clear();
	Console.WriteLine("----------------------------------------");
	if (window.Page is TabbedPage tabs)
		Console.WriteLine("Tabs: " + string.Join("  ", tabs.Children.Select(t => t == tabs.CurrentPage ? "[" + t.Title + "]" : t.Title)));
	Page page = TopPage();
	Console.WriteLine("Page: " + page.GetType().Name);
	foreach (View view in Descendants((page as ContentPage)?.Content))
	{
		string text = view switch
		{
			Label label when label.FormattedText != null => string.Concat(label.FormattedText.Spans.Select(s => s.Text)),
			Label label => label.Text,
			Entry entry => "entry " + NameOf(entry) + ": " + (string.IsNullOrEmpty(entry.Text) ? "(" + entry.Placeholder + ")" : entry.IsPassword ? new string('*', entry.Text.Length) : entry.Text) + (entry.IsEnabled ? "" : " (disabled)"),
			Picker picker => "picker " + NameOf(picker) + ": " + string.Join(" | ", picker.Items.Select((item, i) => i == picker.SelectedIndex ? i + ":>" + item + "<" : i + ":" + item)),
			Switch toggle => ("switch " + NameOf(toggle)).TrimEnd() + ": " + (toggle.IsToggled ? "on" : "off"),
			Button button => "button " + button.Text + (button.IsEnabled ? "" : " (disabled)"),
			_ => null
		};
		if (string.IsNullOrEmpty(text))
			continue;
		if (view is Label)
			Console.WriteLine("  " + text.Replace("\r\n", "\n  ").TrimEnd());
		else
		{
			controls.Add(view);
			Console.WriteLine("  [" + controls.Count + "] " + text);
		}
	}
}

IEnumerable<View> Descendants(View view)
{
	if (view == null || !view.IsVisible)
		yield break;
	yield return view;
	IEnumerable<IView> children = view switch
	{
		Layout layout => layout.Children,
		ContentView content => new[] { content.Content },
		ScrollView scroll => new[] { scroll.Content },
		_ => Array.Empty<IView>()
	};
	foreach (View child in children.OfType<View>())
		foreach (View descendant in Descendants(child))
			yield return descendant;
}
