/*
 * Checks three things from tab 0's home and tab 1's About page: importing a customer's setup, the
 * settings page behind the PIN with its area and work group lists, and refreshing the employee
 * list. Most tests start from AppHarness.Imported, so customer 1001 is already applied, and then
 * read back both the controls and Preferences. Calling Start again shows what a restarted app
 * takes from Preferences. harness.Query adds rows to the service's database, so the service has
 * new data to answer with.
 */
using ClockWithID.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Xunit;

namespace ClockWithID.Tests;

// J2 to J6: import settings, settings, areas, work groups, refresh employees.
public class SettingsTests
{
	/// <summary>
	/// What cbEmployees lists for the seed: the placeholder first, then the names by surname
	/// (Brown, Jones, Smith, Wilson).
	/// </summary>
	static readonly string[] CurrentEmployees = { "<Select Employee>", "Carol Brown", "Bob Jones", "Ann Smith", "Emma Wilson" };

	/// <summary>
	/// Selects tab 1, asks for settings and enters the PIN. With the right PIN, the settings page
	/// is on top of tab 1.
	/// </summary>
	static void OpenSettings(AppHarness harness, string pin)
	{
		harness.Tabs.CurrentPage = harness.Tabs.Children[1];
		harness.Tap("btnSetting", 1);
		harness.Type("tbPIN", pin, 1);
		harness.Tap("btnLogin", 1);
	}

	[Fact]
	public void ImportSettingsAppliesSavesAndRebrandsTheCustomersSetup()
	{
		using var harness = AppHarness.Imported();

		Assert.Contains("Toast: Customer settings imported successfully", harness.Output);
		Assert.IsType<home>(harness.Top());
		Assert.Equal("Example Care Ltd", harness.Find<Label>("lblCompany").Text);
		Assert.Equal("Welcome to Example Care", harness.Find<Label>("lblText").Text);
		Assert.Equal(Color.FromArgb("#2E7D32"), harness.Find<Button>("btnClockIn").BackgroundColor);
		Assert.Equal(Color.FromArgb("#C62828"), harness.Find<Button>("btnClockOut").BackgroundColor);
		Assert.True(harness.Find<Button>("btnBreakIn").IsVisible);
		Assert.True(harness.Find<Button>("btnVisitorIn").IsVisible);
		Assert.Equal(Color.FromArgb("#A5D6A7"), harness.Tabs.BarBackgroundColor);
		// On tab 1, lblCompany names a Span, not a Label.
		Assert.Equal("Example Care Ltd", harness.Find<Span>("lblCompany", 1).Text);
		Assert.Equal(CurrentEmployees, harness.Find<Picker>("cbEmployees").Items);

		var saved = new Dictionary<string, string>
		{
			["IPAddress"] = "127.0.0.1:" + harness.Port, ["Project"] = "1", ["PIN"] = "1234", ["Method"] = "2", ["Name"] = "Example Care Ltd",
			["Colour"] = "#A5D6A7", ["InColour"] = "#2E7D32", ["OutColour"] = "#C62828", ["FrontText"] = "Welcome to Example Care", ["Client"] = "7",
			["Break"] = "1", ["Visitor"] = "1", ["Sound"] = "1", ["DirectionCheck"] = "1", ["Ver"] = "1036"
		};
		foreach (var setting in saved)
			Assert.Equal(setting.Value, Preferences.Default.Get(setting.Key, ""));

		// The second Start must take every value from Preferences, with no new import.
		harness.Start();
		Assert.Equal("Example Care Ltd", App.mp.m_szName);
		Assert.Equal("1234", App.mp.m_szPIN);
		Assert.Equal(1, App.mp.m_nBreak);
		Assert.IsType<home>(harness.Top());
		Assert.Equal(CurrentEmployees, harness.Find<Picker>("cbEmployees").Items);
	}

	[Fact]
	public void EnterInTheCustomerIdImportsTheSetup()
	{
		using var harness = new AppHarness();
		harness.StartServer();
		harness.Start();
		// The spaces around the ID show that it is trimmed, and SendCompleted stands for pressing
		// Enter.
		harness.Type("tbID", " 1001 ");
		harness.Find<Entry>("tbID").SendCompleted();
		AppHarness.WaitForPopups();

		Assert.Contains("Toast: Customer settings imported successfully", harness.Output);
		Assert.Equal("127.0.0.1:" + harness.Port, App.mp.m_szServer);
		Assert.IsType<home>(harness.Top());
	}

	[Fact]
	public void ImportSettingsReportsAnUnknownCustomerAndAMissingService()
	{
		using var harness = new AppHarness();
		harness.StartServer();
		harness.Start();
		harness.Type("tbID", "9999");
		harness.Tap("btnSave");
		Assert.Contains("Toast: This customer ID is not recognised", harness.Output);
		// An unknown customer leaves the default company name in place.
		Assert.Equal("Sample Company Ltd", App.mp.m_szName);
		Assert.IsType<home>(harness.Top());

		harness.StopServer();
		// btnImport on tab 1 opens the same import page on that tab.
		harness.Tap("btnImport", 1);
		harness.Type("tbID", "1001", 1);
		harness.Tap("btnSave", 1);
		Assert.Contains("Alert: Communications Problem: Customer server not found", harness.Output);
		Assert.Equal("", App.mp.m_szServer);

		harness.Find<Entry>("tbID", 1).SendCompleted();
		AppHarness.WaitForPopups();
		// Enter repeats the import and gives a second alert; Split's length minus one counts the
		// occurrences. The entry is enabled again afterwards.
		Assert.Equal(2, harness.Output.Split("Alert: Communications Problem").Length - 1);
		Assert.True(harness.Find<Entry>("tbID", 1).IsEnabled);
	}

	[Fact]
	public void ImportSettingsWithNoPinKeepsTheCompanyPin()
	{
		using var harness = AppHarness.Imported();
		// Copies customer 1001's setup as customer 1002 with one column left empty, so that
		// customer 1002 has no PIN.
		harness.Query("insert into tablet_setups select '1002', Server, Project, Timeout, Method, Name, Colour, Image, '', InColour, OutColour, "
			+ "FrontImage, FrontText, Client, ClockingMethod, BreakButtons, VisitorButtons, Sound, DirectionCheck from tablet_setups");
		harness.Tap("btnImport", 1);
		harness.Type("tbID", "1002", 1);
		harness.Tap("btnSave", 1);

		// Two toasts: one from Imported and one from this import.
		Assert.Equal(2, harness.Output.Split("Toast: Customer settings imported successfully").Length - 1);
		Assert.Equal("1234", App.mp.m_szPIN);
		Assert.Equal("1234", Preferences.Default.Get("PIN", ""));
	}

	[Fact]
	public void SettingsOkSavesTheValuesForTheNextStart()
	{
		using var harness = AppHarness.Imported();
		OpenSettings(harness, "1234");
		// The settings page opens filled with the imported values: the saved server, unit 0 and
		// method index 2.
		Assert.Equal("127.0.0.1:" + harness.Port, harness.Find<Entry>("tbIP", 1).Text);
		Assert.Equal("0", harness.Find<Entry>("tbUnit", 1).Text);
		Assert.Equal(2, harness.Find<Picker>("cbMethod", 1).SelectedIndex);

		harness.Type("tbUnit", "T5", 1);
		harness.Type("tbClient", "9", 1);
		harness.Pick("cbMethod", "Dropdown Only", 1);
		harness.Pick("cbBreak", "No", 1);
		harness.Pick("cbDirectionCheck", "No", 1);
		// btnBack saves and closes. Home hides the break buttons at once, and the next Start reads
		// the new values.
		harness.Tap("btnBack", 1);

		Assert.IsType<home>(harness.Top());
		Assert.IsType<AboutPage>(harness.Top(1));
		Assert.False(harness.Find<Button>("btnBreakIn").IsVisible);
		harness.Start();
		Assert.Equal("T5", App.mp.m_szUnit);
		Assert.Equal("9", App.mp.m_szClient);
		Assert.Equal(1, App.mp.m_nMethod);
		Assert.Equal(0, App.mp.m_nBreak);
		Assert.Equal(0, App.mp.m_nDirectionCheck);
	}

	[Fact]
	public void SettingsRefuseAWrongPinAndCancelSavesNothing()
	{
		using var harness = AppHarness.Imported();
		OpenSettings(harness, "0000");
		Assert.Contains("Alert: PIN Authority: PIN incorrect", harness.Output);
		Assert.IsType<AboutPage>(harness.Top(1));

		OpenSettings(harness, "1234");
		harness.Type("tbUnit", "T5", 1);
		harness.Tap("btnCancel", 1);
		Assert.IsType<AboutPage>(harness.Top(1));
		Assert.Equal("0", App.mp.m_szUnit);
		// Neither the import nor Cancel writes a Unit preference.
		Assert.False(Preferences.Default.ContainsKey("Unit"));
	}

	/// <summary>
	/// mainPanel holds one Grid whose StackLayout cells hold the switches, taken in the grid's
	/// order.
	/// </summary>
	static List<MySwitch> Switches(AppHarness harness) =>
		((Grid)harness.Find<StackLayout>("mainPanel", 1).Children.Single()).Children.OfType<StackLayout>().SelectMany(cell => cell.Children.OfType<MySwitch>()).ToList();

	/// <summary>
	/// Each switch writes the preference at once, as the names switched on, each followed by ;;;.
	/// Switching the second on and then off leaves names[0];;;, and Cancel keeps it, so on
	/// reopening only the first is on.
	/// </summary>
	static void TogglesSaveTheSwitchedOnNames(string button, string preference, string[] names)
	{
		using var harness = AppHarness.Imported();
		OpenSettings(harness, "1234");
		harness.Tap(button, 1);
		List<MySwitch> switches = Switches(harness);
		Assert.Equal(names, switches.Select(s => s.szTag));
		Assert.All(switches, s => Assert.False(s.IsToggled));

		switches[0].IsToggled = true;
		switches[1].IsToggled = true;
		switches[1].IsToggled = false;
		Assert.Equal(names[0] + ";;;", Preferences.Default.Get(preference, ""));

		harness.Tap("btnCancel", 1);
		harness.Tap(button, 1);
		Assert.Equal(new[] { true, false }, Switches(harness).Select(s => s.IsToggled));
	}

	[Fact]
	public void AreasSaveTheSwitchedOnAreas() => TogglesSaveTheSwitchedOnNames("btnAreas", "Areas", new[] { "North", "South" });

	[Fact]
	public void WorkGroupsSaveTheSwitchedOnGroups() => TogglesSaveTheSwitchedOnNames("btnWorkGroups", "WorkGroups", new[] { "Carers", "Nurses" });

	[Fact]
	public void RefreshFillsHomeWithTheEmployeesTheFilterChooses()
	{
		using var harness = AppHarness.Imported();
		// After refresh, Zoe Adams (ID 1006) comes first by surname, and the new list is saved in
		// Employees.
		harness.Query("insert into template_1006 values (6, 'Adams', 'Zoe', 'P6', '1006', 0, '')");
		harness.Tap("btnRefresh", 1);
		Assert.Equal(new[] { "<Select Employee>", "Zoe Adams", "Carol Brown", "Bob Jones", "Ann Smith", "Emma Wilson" }, harness.Find<Picker>("cbEmployees").Items);
		Assert.Contains("Zoe", Preferences.Default.Get("Employees", ""));

		// Filter 1 keeps employees in the selected areas, so South gives Carol Brown and Emma
		// Wilson. Filter 2 keeps the selected work groups, so Carers gives Carol Brown and Ann
		// Smith, even though South stays in selectedAreas.
		App.mp.m_nFilter = 1;
		App.mp.selectedAreas.Add("South");
		harness.Tap("btnRefresh", 1);
		Assert.Equal(new[] { "<Select Employee>", "Carol Brown", "Emma Wilson" }, harness.Find<Picker>("cbEmployees").Items);

		App.mp.m_nFilter = 2;
		App.mp.selectedWorkGroups.Add("Carers");
		harness.Tap("btnRefresh", 1);
		Assert.Equal(new[] { "<Select Employee>", "Carol Brown", "Ann Smith" }, harness.Find<Picker>("cbEmployees").Items);
	}
}
