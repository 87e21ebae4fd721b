/*
 * Drives the home page of an imported harness through Clock, then checks the page on top,
 * lblMessage, the lines written to Output and the rows the service stored in clockings. The
 * confirm page enables one of two buttons: btnLogin confirms an In or Arrived clocking and btnOut
 * an Out or Departed one, while a direction warning enables both. Some tests set App.mp fields
 * directly to change the clocking method, the unit or the direction check.
 */
using ClockWithID.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using Xunit;

namespace ClockWithID.Tests;

// J7 and J8: clocking in, out and on breaks by each method, and the queue of clockings the service couldn't take.
public class ClockingTests
{
	// Home: picks the employee and taps the button, then types the personal PIN where the page asks for it.
	static void Clock(AppHarness harness, string employee, string button, string pin = null)
	{
		// A null employee leaves the picker as it is, for the method that takes a typed ID
		// instead.
		if (employee != null)
			harness.Pick("cbEmployees", employee);
		harness.Tap(button);
		// A null pin skips the PIN step and leaves the PIN page open. An empty pin is still typed,
		// and btnLogin is still tapped.
		if (pin != null)
		{
			harness.Type("tbPIN", pin);
			harness.Tap("btnLogin");
		}
	}

	static string Message(AppHarness harness) => harness.Find<Label>("lblMessage").Text;

	[Fact]
	public void DropdownWithPinClocksInAndOut()
	{
		using var harness = AppHarness.Imported();
		Clock(harness, "Ann Smith", "btnClockIn", "1001");
		Assert.IsType<clockingconfirm>(harness.Top());
		Assert.StartsWith("Please Confirm: Ann Smith is clocking In at ", Message(harness));
		Assert.False(harness.Find<Button>("btnOut").IsEnabled);
		harness.Tap("btnLogin");
		Assert.IsType<home>(harness.Top());
		Assert.Equal("Clocking Saved", Message(harness));

		Clock(harness, "Ann Smith", "btnClockOut", "1001");
		Assert.False(harness.Find<Button>("btnLogin").IsEnabled);
		harness.Tap("btnOut");

		string[][] clockings = harness.Query("select WandID, ButtonID, Direction, ClientID, Latitude, Longitude, AppID, WandTime from clockings order by ID");
		// Take(7) leaves out WandTime, which the next lines check. WandID 0 is the unit the
		// settings page shows after import, ClientID 7 is the customer's client, and latitude and
		// longitude stay empty while CLOCK_LOCATION is unset.
		Assert.Equal(new[] { "0", "1001", "In", "7", "", "", "CID 2.19 - " + App.mp.m_szUnique }, clockings[0].Take(7));
		Assert.Equal("Out", clockings[1][2]);
		Assert.True(DateTime.Now - DateTime.Parse(clockings[1][7]) < TimeSpan.FromMinutes(1));
	}

	[Fact]
	public void ClockingsTheServiceCantTakeAreSentInOrderAfterTheNextOne()
	{
		using var harness = AppHarness.Imported();
		// With the service stopped, each clocking goes to the FailData queue, and lblMessage gives
		// the count of queued clockings in brackets.
		harness.StopServer();
		Clock(harness, "Ann Smith", "btnClockIn", "1001");
		harness.Tap("btnLogin");
		Assert.Equal("Clocking Saved (1)", Message(harness));
		Clock(harness, "Bob Jones", "btnClockIn", "1002");
		harness.Tap("btnLogin");
		Assert.Equal("Clocking Saved (2)", Message(harness));
		Assert.Equal(2, Preferences.Default.Get("FailData", "").Split("+++", StringSplitOptions.RemoveEmptyEntries).Length);
		// Starting the app again reads the queue back from Preferences, so the third failure makes
		// the count 3.
		harness.Start();
		Clock(harness, "Ann Smith", "btnClockIn", "1001");
		harness.Tap("btnLogin");
		Assert.Equal("Clocking Saved (3)", Message(harness));

		// Restarted on the same Port, the service first receives this new clocking and then the
		// three queued ones in order, giving 1003, 1001, 1002, 1001, and the queue preference is
		// emptied.
		harness.StartServer();
		Clock(harness, "Carol Brown", "btnClockIn", "1003");
		harness.Tap("btnLogin");
		AppHarness.WaitForPopups();

		Assert.Equal("Clocking Saved", Message(harness));
		Assert.Equal("", Preferences.Default.Get("FailData", ""));
		Assert.Equal(new[] { "1003", "1001", "1002", "1001" }, harness.Query("select ButtonID from clockings order by ID").Select(row => row[0]));
	}

	[Fact]
	public void IdOnlyTakesAKnownTypedId()
	{
		using var harness = AppHarness.Imported();
		// Method 0 takes an ID typed on the PIN page with no employee picked. An empty ID and an
		// unknown one are both refused.
		App.mp.m_nMethod = 0;
		Clock(harness, null, "btnClockIn", "");
		Assert.Contains("Alert: ID Authority: An ID must exist", harness.Output);
		Assert.IsType<home>(harness.Top());

		Clock(harness, null, "btnClockIn", "9999");
		Assert.Contains("Alert: ID Authority: ID not recognised", harness.Output);
		Assert.IsType<home>(harness.Top());

		// Without a pin the PIN page stays open, and its label asks for the ID.
		Clock(harness, null, "btnClockIn");
		Assert.Equal("Enter Employee ID", harness.Find<Label>("lblPIN").Text);
		harness.Type("tbPIN", "1002");
		harness.Tap("btnLogin");
		Assert.StartsWith("Please Confirm: Bob Jones is clocking In", Message(harness));
	}

	[Fact]
	public void DropdownOnlyNeedsAPickedEmployeeWithAnId()
	{
		using var harness = AppHarness.Imported();
		// Method 1 takes the picked name alone, without the PIN page, but the employee must still
		// have an ID, and Emma Wilson has none.
		App.mp.m_nMethod = 1;
		Clock(harness, null, "btnClockIn");
		Assert.Contains("Alert: Clock In / Out: Please select an employee name from the list", harness.Output);
		Clock(harness, "Emma Wilson", "btnClockIn");
		Assert.Contains("Alert: Clock In / Out: An ID must exist for this user", harness.Output);
		Assert.IsType<home>(harness.Top());

		Clock(harness, "Carol Brown", "btnClockIn");
		Assert.StartsWith("Please Confirm: Carol Brown is clocking In", Message(harness));
	}

	[Fact]
	public void ClockingRefusesAWrongPinAnEmployeeWithoutIdAndAnEmptyUnit()
	{
		using var harness = AppHarness.Imported();
		// 1002 is Bob Jones's ID, so it is refused for Ann Smith.
		Clock(harness, "Ann Smith", "btnClockIn", "1002");
		Assert.Contains("Alert: ID Authority: ID incorrect", harness.Output);
		Assert.IsType<home>(harness.Top());

		Clock(harness, "Emma Wilson", "btnClockIn");
		Assert.Contains("Alert: Clock In / Out: An ID must exist for this user", harness.Output);

		// An empty unit is refused even for an employee with an ID, and no row reaches the
		// clockings table.
		App.mp.m_szUnit = "";
		Clock(harness, "Ann Smith", "btnClockIn");
		Assert.Contains("Alert: Clock In / Out: Please fill in the Unit ID before using this feature.", harness.Output);
		Assert.IsType<home>(harness.Top());
		Assert.Empty(harness.Query("select * from clockings"));
	}

	[Fact]
	public void DirectionCheckWarnsWithASoundElseTheSavedListConfirms()
	{
		using var harness = AppHarness.Imported();
		Clock(harness, "Ann Smith", "btnClockIn", "1001");
		harness.Tap("btnLogin");
		// A second In after a saved In gets the service's warning, plays a sound and enables both
		// buttons.
		Clock(harness, "Ann Smith", "btnClockIn", "1001");
		Assert.Equal("Warning: Ann Smith is already clocked in", Message(harness));
		Assert.Contains("Sound played: ", harness.Output);
		Assert.True(harness.Find<Button>("btnLogin").IsEnabled);
		Assert.True(harness.Find<Button>("btnOut").IsEnabled);

		harness.Tap("btnBack");
		// With the direction check off, the message carries the time to the minute as dd/MM/yyyy
		// HH:mm, and for an Out only btnOut is enabled.
		App.mp.m_nDirectionCheck = 0;
		Clock(harness, "Bob Jones", "btnClockOut", "1002");
		Assert.Equal("Please Confirm: Bob Jones is clocking Out at " + DateTime.Now.ToString("dd/MM/yyyy HH:mm"), Message(harness));
		Assert.False(harness.Find<Button>("btnLogin").IsEnabled);
		Assert.True(harness.Find<Button>("btnOut").IsEnabled);
	}

	[Fact]
	public void BreakButtonsClockDepartedAndArrivedWithThePosition()
	{
		using var harness = AppHarness.Imported();
		// The app takes its position from CLOCK_LOCATION here. The variable is cleared in finally
		// because it is shared by the whole process, and other tests expect empty coordinates.
		Environment.SetEnvironmentVariable("CLOCK_LOCATION", "53.74,-0.33");
		try
		{
			Clock(harness, "Ann Smith", "btnClockIn", "1001");
			harness.Tap("btnLogin");
			Clock(harness, "Ann Smith", "btnBreakOut", "1001");
			Assert.False(harness.Find<Button>("btnLogin").IsEnabled);
			harness.Tap("btnOut");
			Clock(harness, "Ann Smith", "btnBreakIn", "1001");
			Assert.False(harness.Find<Button>("btnOut").IsEnabled);
			harness.Tap("btnLogin");
		}
		finally
		{
			Environment.SetEnvironmentVariable("CLOCK_LOCATION", null);
		}

		// btnBreakOut stores Departed and btnBreakIn Arrived. The last row holds the position,
		// split into latitude and longitude.
		Assert.Equal(new[] { "In", "Departed", "Arrived" }, harness.Query("select Direction from clockings order by ID").Select(row => row[0]));
		Assert.Equal(new[] { "53.74", "-0.33" }, harness.Query("select Latitude, Longitude from clockings order by ID desc limit 1")[0]);
	}
}
