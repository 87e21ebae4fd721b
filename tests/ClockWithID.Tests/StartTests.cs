/*
 * Starts the app through the test harness with no imported data and checks the first screen: two
 * tabs with a set bar colour, the home page at the root of the first tab, and the import page
 * pushed on top of it.
 */
using ClockWithID.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Xunit;

namespace ClockWithID.Tests;

public class StartTests
{
	[Fact]
	public void FirstStartShowsBrandedTabsAndOpensImportSettings()
	{
		var harness = new AppHarness();
		harness.Start();

		Assert.Equal(new[] { "Home", "About" }, harness.Tabs.Children.Select(tab => tab.Title));
		Assert.Equal(Color.FromArgb("#C8BFE7"), harness.Tabs.BarBackgroundColor);
		var homeStack = harness.Tabs.Children[0].Navigation.NavigationStack;
		Assert.IsType<home>(homeStack[0]);
		Assert.Equal("Sample Company Ltd", homeStack[0].FindByName<Label>("lblCompany").Text);
		// On a plain start the page above home is import, while the Imported harnesses in other
		// tests begin on home.
		Assert.IsType<import>(harness.Top());
		Assert.Equal("2.19", harness.Find<Span>("lblVer", 1).Text);
		Assert.Equal("Sample Company Ltd", harness.Find<Span>("lblCompany", 1).Text);
	}
}
