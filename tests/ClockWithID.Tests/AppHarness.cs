using ClockWithID;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ClockWithID.Tests;

// Starts the app as the tablet does, with Preferences of its own, and reads what it shows.
public class AppHarness
{
	public readonly StringWriter Output = new StringWriter();
	public Window Window;

	public AppHarness()
	{
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("clockwithid").FullName);
		Console.SetOut(Output);
	}

	public void Start()
	{
		var application = (IApplication)MauiProgram.CreateMauiApp().Services.GetService(typeof(IApplication));
		Window = application.CreateWindow(null);
		Window.SendActivated();
	}

	public TabbedPage Tabs => (TabbedPage)Window.Page;

	public Page Top(int tab = 0) => ((NavigationPage)Tabs.Children[tab]).CurrentPage;

	public T Find<T>(string name, int tab = 0) => Top(tab).FindByName<T>(name);

	public void Tap(string button, int tab = 0)
	{
		Find<Button>(button, tab).SendClicked();
		WaitForPopups();
	}

	public static void WaitForPopups()
	{
		for (int waited = 0; Popup.Open.Count > 0 && waited < 400; waited++)
			Thread.Sleep(25);
		Thread.Sleep(25);
	}
}
