/*
 * Runs the app in the test process against GPSService.Service on a loopback port. The constructor
 * gives each harness its own temp folder as XDG_DATA_HOME and captures standard output for Output
 * to read, since toasts, alerts and sounds appear there as lines. StartServer must come before
 * Start or Imported, and Tap and Pick then wait for popups to close. Console, the environment, the
 * default proxy and the open popups are shared by the whole process, which is why the assembly
 * turns off test parallelization.
 */
using System.Net;
using ClockWithID;
using CommunityToolkit.Maui.Views;
using Microsoft.AspNetCore.Builder;
using Microsoft.Data.Sqlite;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace ClockWithID.Tests;

// Starts the app as the tablet does, with Preferences of its own, against the web services' replacement
// started on a loopback port and reached through the proxy setting, and reads what the app shows.
public class AppHarness : IDisposable
{
	readonly StringWriter output = new StringWriter();
	readonly string folder = Directory.CreateTempSubdirectory("clockwithid").FullName;
	WebApplication server;
	/// <summary>
	/// Port starts at 0, so the first StartServer asks for any free port and records the one it
	/// gets. A later StartServer reuses that port, so the server address the app saved on import
	/// still reaches the restarted service.
	/// </summary>
	public int Port;
	public Window Window;

	public AppHarness()
	{
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
		// Synchronized, so writes from several threads pass through the writer one at a time.
		Console.SetOut(TextWriter.Synchronized(output));
	}

	public string Output => output.ToString();

	public void StartServer(string version = "1036")
	{
		server = GPSService.Service.Build(new[] { "--urls", "http://127.0.0.1:" + Port, "--Database", Path.Combine(folder, "gps.db"),
			"--Version", version, "--Logging:LogLevel:Default=Warning" });
		server.StartAsync().GetAwaiter().GetResult();
		Port = new Uri(server.Urls.First()).Port;
		// Set only after Port is read back, because while Port is still 0 the proxy address would
		// name no server.
		WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + Port);
	}

	public void StopServer()
	{
		server.StopAsync().GetAwaiter().GetResult();
		server = null;
	}

	public string[][] Query(string sql)
	{
		// Pooling=False, so each call opens and closes its own connection to the file the service
		// also writes.
		using var connection = new SqliteConnection("Data Source=" + Path.Combine(folder, "gps.db") + ";Pooling=False");
		connection.Open();
		using var command = connection.CreateCommand();
		command.CommandText = sql;
		using var reader = command.ExecuteReader();
		var rows = new List<string[]>();
		while (reader.Read())
			rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i))).ToArray());
		return rows.ToArray();
	}

	public void Start()
	{
		var application = (IApplication)MauiProgram.CreateMauiApp().Services.GetService(typeof(IApplication));
		Window = application.CreateWindow(null);
		Window.SendActivated();
	}

	// The replacement running, the app started and the seed's customer imported on the first start.
	public static AppHarness Imported(string version = "1036")
	{
		var harness = new AppHarness();
		harness.StartServer(version);
		harness.Start();
		harness.Type("tbID", "1001");
		harness.Tap("btnSave");
		return harness;
	}

	public TabbedPage Tabs => (TabbedPage)Window.Page;

	/// <summary>
	/// Each tab is a NavigationPage: tab 0 holds home's stack and tab 1 the About page's, as the
	/// tests use them.
	/// </summary>
	public Page Top(int tab = 0) => ((NavigationPage)Tabs.Children[tab]).CurrentPage;

	public T Find<T>(string name, int tab = 0) => Top(tab).FindByName<T>(name);

	public void Type(string entry, string text, int tab = 0) => Find<Entry>(entry, tab).Text = text;

	public void Tap(string button, int tab = 0)
	{
		Find<Button>(button, tab).SendClicked();
		WaitForPopups();
	}

	public void Pick(string picker, string item, int tab = 0)
	{
		Picker found = Find<Picker>(picker, tab);
		found.SelectedIndex = found.Items.IndexOf(item);
		WaitForPopups();
	}

	public static void WaitForPopups()
	{
		// Polls while any popup is open, at most 400 times 25 ms, which is 10 seconds, and then
		// pauses once more.
		for (int waited = 0; Popup.Open.Count > 0 && waited < 400; waited++)
			Thread.Sleep(25);
		Thread.Sleep(25);
	}

	public void Dispose()
	{
		server?.StopAsync().GetAwaiter().GetResult();
	}
}
