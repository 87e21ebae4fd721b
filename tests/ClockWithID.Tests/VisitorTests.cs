/*
 * Exercises the visitor arrival, add-visitor and departure flows through AppHarness on imported
 * data, checking picker items, the notes label, alert output and the rows written to visitors and
 * visitor_clockings. Each test taps a home button, picks from cbVisitors and taps btnSave, and a
 * successful save returns to home. Every harness is disposed by using, so no data carries over
 * between tests or loop passes.
 */
using ClockWithID.Views;
using Microsoft.Maui.Controls;
using Xunit;

namespace ClockWithID.Tests;

// J9 to J11: visitor in, add visitor, visitor out.
public class VisitorTests
{
	/// <summary>
	/// Reads the label that shows the picked visitor's details as CRLF-separated lines.
	/// </summary>
	static string Notes(AppHarness harness) => harness.Find<Label>("lblVisitorNotes").Text;

	// Visitor In: "<Not in List>", then the add page filled in for Hannah White of Hull Plumbing and saved.
	static void AddHannahWhite(AppHarness harness, string visiting)
	{
		// Picking this entry opens the add page rather than selecting a visitor.
		harness.Pick("cbVisitors", "<Not in List>");
		harness.Type("tbSurname", "White");
		harness.Type("tbFirstName", "Hannah");
		harness.Type("tbOrganisation", "Hull Plumbing");
		harness.Pick("cbVisiting", visiting);
		// Saving returns to the visitor page with the new visitor selected, so callers tap btnSave
		// again to log the arrival.
		harness.Tap("btnSave");
	}

	[Fact]
	public void VisitorInLogsTheArrivalWithHealthAndSafety()
	{
		using var harness = AppHarness.Imported();
		harness.Tap("btnVisitorIn");
		Assert.Equal(new[] { "<Select Visitor>", "<Not in List>", "Black, George", "Green, Fiona" }, harness.Find<Picker>("cbVisitors").Items);
		harness.Pick("cbVisitors", "Black, George");
		// Empty address lines still produce their own CRLF pairs, and this visitor has no
		// organisation.
		Assert.Equal("Name: Black, George\r\nOrganisation: \r\nAddress: 3 Low Road\r\nBeverley\r\n\r\n\r\nHU17 0AA\r\nPhone: 01482 000002\r\n"
			+ "Email: george@example.com\r\nVisiting: Bob Jones\r\nStaff Phone: 07700 900002\r\n", Notes(harness));
		Assert.False(harness.Find<Switch>("swHealthAndSafety").IsToggled);

		harness.Find<Switch>("swHealthAndSafety").IsToggled = true;
		harness.Tap("btnSave");

		Assert.Contains("Alert: Visitor: Arrival Logged", harness.Output);
		Assert.IsType<home>(harness.Top());
		// EmpID 2 is the staff member named under Visiting, and HS 1 comes from the switch just
		// turned on.
		Assert.Equal(new[] { "2", "0", "In", "2", "1" }, harness.Query("select VisitorID, Term, Direction, EmpID, HS from visitor_clockings").Single());
		// Turning the switch on also updates the visitor's own HS flag, not only the clocking row.
		Assert.Equal("1", harness.Query("select HS from visitors where VisitorID = 2")[0][0]);
	}

	[Fact]
	public void AddVisitorListsAndSelectsTheNewVisitor()
	{
		using var harness = AppHarness.Imported();
		harness.Tap("btnVisitorIn");
		harness.Pick("cbVisitors", "<Not in List>");
		Assert.IsType<visitoradd>(harness.Top());
		harness.Type("tbSurname", "White");
		harness.Type("tbFirstName", "Hannah");
		harness.Type("tbOrganisation", "Hull Plumbing");
		// With no staff member picked in cbVisiting, the save keeps the add page open and writes
		// no visitor.
		harness.Tap("btnSave");
		Assert.IsType<visitoradd>(harness.Top());
		Assert.Empty(harness.Query("select * from visitors where Surname = 'White'"));

		harness.Pick("cbVisiting", "Bob Jones");
		harness.Tap("btnSave");

		Assert.IsType<visitorpage>(harness.Top());
		Picker visitors = harness.Find<Picker>("cbVisitors");
		Assert.Equal("White, Hannah", visitors.Items[visitors.SelectedIndex]);
		Assert.StartsWith("Name: White, Hannah\r\nOrganisation: Hull Plumbing\r\n", Notes(harness));
		// EmpID 2 matches the staff member picked in cbVisiting.
		Assert.Equal(new[] { "Hannah", "Hull Plumbing", "2" }, harness.Query("select FirstName, Organisation, EmpID from visitors where Surname = 'White'").Single());
		harness.Tap("btnSave");
		Assert.Contains("Alert: Visitor: Arrival Logged", harness.Output);
	}

	[Fact]
	public void AddVisitorForTheOneSpecialCustomerShowsOnlyTheNewVisitorsNotes()
	{
		using var harness = AppHarness.Imported();
		// With this company name, the imported visitors are left out of the list and only visitors
		// added afterwards appear.
		App.mp.m_szName = "DraraLix (Hull) Ltd";
		harness.Tap("btnVisitorIn");
		Assert.Equal(new[] { "<Select Visitor>", "<Not in List>" }, harness.Find<Picker>("cbVisitors").Items);
		AddHannahWhite(harness, "Bob Jones");

		Assert.Equal(new[] { "<Select Visitor>", "<Not in List>", "White, Hannah" }, harness.Find<Picker>("cbVisitors").Items);
		Assert.StartsWith("Name: White, Hannah\r\nOrganisation: Hull Plumbing\r\n", Notes(harness));
		harness.Tap("btnSave");
		// The new visitor gets ID 3, after the two imported visitors.
		Assert.Equal(new[] { "3", "In", "2" }, harness.Query("select VisitorID, Direction, EmpID from visitor_clockings").Single());
	}

	[Fact]
	public void VisitorOutLogsTheDeparture()
	{
		using var harness = AppHarness.Imported();
		harness.Tap("btnVisitorOut");
		// The departure list has no "<Not in List>" entry, so no visitor can be added from it.
		Assert.Equal(new[] { "<Select Visitor>", "Black, George", "Green, Fiona" }, harness.Find<Picker>("cbVisitors").Items);
		harness.Pick("cbVisitors", "Green, Fiona");
		Assert.StartsWith("Name: Green, Fiona\r\nOrganisation: Acme Supplies\r\n", Notes(harness));
		harness.Tap("btnSave");

		Assert.Contains("Alert: Visitor: Departure Logged", harness.Output);
		Assert.IsType<home>(harness.Top());
		Assert.Equal(new[] { "1", "Out", "1" }, harness.Query("select VisitorID, Direction, EmpID from visitor_clockings").Single());
	}

	[Fact]
	public void SaveWithNoVisitorPickedAsksForOne()
	{
		using var harness = AppHarness.Imported();
		harness.Tap("btnVisitorIn");
		harness.Tap("btnSave");
		harness.Tap("btnCancel");
		harness.Tap("btnVisitorOut");
		harness.Tap("btnSave");

		// Splitting on the alert and subtracting one counts its occurrences: one from each page,
		// both with Clock In wording.
		Assert.Equal(2, harness.Output.Split("Alert: Clock In: Please select a visitor").Length - 1);
		// A failed save leaves the visitor page on top.
		Assert.IsType<visitorpage>(harness.Top());
		Assert.Empty(harness.Query("select * from visitor_clockings"));
	}

	[Fact]
	public void TheServiceVersionChoosesTheVisitorCalls()
	{
		// Each pass builds a fresh harness with a different version string, which decides what the
		// visitor page offers and stores.
		foreach (string version in new[] { "1036", "1035", "1034", "1031" })
		{
			using var harness = AppHarness.Imported(version);
			harness.Tap("btnVisitorIn");
			// Only 1036 shows the switch, and only there does picking a visitor load its stored HS
			// flag.
			Assert.Equal(version == "1036", harness.Find<Switch>("swHealthAndSafety").IsVisible);
			harness.Pick("cbVisitors", "Green, Fiona");
			Assert.Equal(version == "1036" || version == "1035", Notes(harness).Contains("Organisation: Acme Supplies"));
			Assert.Equal(version == "1036", harness.Find<Switch>("swHealthAndSafety").IsToggled);

			AddHannahWhite(harness, "Ann Smith");
			harness.Tap("btnSave");

			Assert.Contains("Alert: Visitor: Arrival Logged", harness.Output);
			// Under 1031 the organisation is not saved, so an empty string is stored.
			Assert.Equal(version == "1031" ? "" : "Hull Plumbing", harness.Query("select Organisation from visitors where Surname = 'White'")[0][0]);
			// The HS column holds 0 only under 1036, because the switch was left off; other
			// versions leave it empty.
			Assert.Equal(version == "1036" ? "0" : "", harness.Query("select HS from visitor_clockings")[0][0]);
		}
	}
}
