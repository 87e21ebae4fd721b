using Xunit;

namespace ClockWithID.Tests;

// The rules the jobs rest on: the service's rows and columns, and the cipher of its parameters.
public class RulesTests
{
	[Fact]
	public void ReturnedRowsSplitRowsAndColumns()
	{
		// Start sets up App.mp, which both calls need.
		new AppHarness().Start();
		string[][] rows = App.mp.getReturnedRows("1:::Smith:::Ann;;;2:::Jones:::Bob;;;3:::Short;;;");

		Assert.Equal(new[] { "1", "Smith", "Ann" }, rows[0]);
		Assert.Equal(new[] { "2", "Jones", "Bob" }, rows[1]);
		// Rows split on ";;;" and columns on ":::". A row with fewer columns gets null for the
		// rest, and an empty reply gives no rows.
		Assert.Equal(new[] { "3", "Short", null }, rows[2]);
		Assert.Empty(App.mp.getReturnedRows(""));
	}

	[Fact]
	public void DecryptGivesBackWhatEncryptMade()
	{
		new AppHarness().Start();
		string text = "select DOC_ID, CARERSSurname from template_1006 where CARERSFormerResident=0 order by CARERSSurname";

		string encrypted = App.Encrypt(text);

		// Encrypt gives uppercase hex, two digits per byte.
		Assert.Matches("^([0-9A-F]{2})+$", encrypted);
		// Decrypt can return trailing '\0' padding, so it is trimmed before comparing.
		Assert.Equal(text, App.mp.Decrypt(encrypted).TrimEnd('\0'));
	}
}
