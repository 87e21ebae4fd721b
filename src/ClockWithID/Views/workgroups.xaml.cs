/*
 * Lists the work groups fetched from the server as a grid of names, each with a switch, and keeps
 * the user's choice both in the app's shared selection list and in stored preferences. The
 * constructor brands the page and requests the job functions. The reply is split into rows by the
 * shared helper, and HandleReturn builds the grid from them. Switches start on when their group is
 * already selected. Toggling a switch flips that group's membership and rewrites the whole list to
 * the preference.
 */
namespace ClockWithID.Views;

using System;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls.Xaml;

/// <summary>
/// Carries the row's first cell so the shared toggle handler can tell which work group changed.
/// </summary>
public class MySwitch : Switch
{
    public string szTag = "";
}

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class workgroups : ContentPage
{
	
	/// <summary>
	/// Rows from the server reply; each inner array holds one row's cells, and the first cell is
	/// used as the group name.
	/// </summary>
	private string[][] szWorkGroupRows;

	public workgroups()
	{
		InitializeComponent();
		BrandPage();

		NavigationPage.SetHasNavigationBar(this, false);  
		NavigationPage.SetHasBackButton(this, false);
		// The reply comes back through HandleReturn, or through HandleFail when the request fails.
		App.mp.CallServerFunctionRetry("GetJobFunctions", false, HandleReturn, HandleFail, true, this);
	}


	//
	// Set colours and labels on page.
	//
	public void BrandPage()
	{
		this.lblCompany.Text = App.mp.m_szName;
		btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
		btnCancel.TextColor = Colors.Black;
	}

	//
	// Cancel pressed.
	//
	void Cancel_Tapped(object sender, EventArgs e)
	{
		this.Navigation.PopAsync();
	}

	public bool HandleFail(FailData fd)
	{
		// The alert is not awaited, so the method returns while the alert is still showing.
		DisplayAlert("Communications Problem", "Customer server not found", "Close");
		return true;
	}
	
	public bool HandleReturn(string szIn)
	{
		if(szIn != null)
		{
			szWorkGroupRows = App.mp.getReturnedRows(szIn);
			// An empty reply adds no grid at all, not even the header row.
			if(szWorkGroupRows.Length > 0)
			{
				// Row 0 holds the headers, so data rows start at 1.
				int nextRow = 1;
				Grid grid = new Grid
				{
					Margin = new Thickness(0),
					RowSpacing = 6,
					ColumnSpacing = 6,
					Padding = new Thickness(0),
				};
				// Layout updates are held back until BatchCommit, after all children are added.
				grid.BatchBegin();
					
				RowDefinition row1 = new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) };
				grid.RowDefinitions.Add(row1);

				string[] headers = { "Name", "Selected" };
				for (int col = 0; col < 2; col++)
				{
					var cellView = new StackLayout();
					var cellBorder = new Frame()
					{
						HorizontalOptions = LayoutOptions.Fill,
						BackgroundColor = Microsoft.Maui.Graphics.Color.FromArgb(App.mp.m_szColour),
						BorderColor = Colors.Black,
						Margin = new Thickness(1),
						Padding = new Thickness(10)
					};

					var cellText = new Label()
					{
						TextColor = Colors.Black,
						Margin = new Thickness(0),
						VerticalTextAlignment = TextAlignment.Center,
						FontAttributes = FontAttributes.Bold,
						HorizontalTextAlignment = TextAlignment.Start,
						HorizontalOptions = LayoutOptions.FillAndExpand,
						Text = headers[col]
					};
					// One auto-width column is added per header.
					grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

					cellBorder.Content = cellText;
					cellView.Children.Add(cellBorder);
					grid.Children.Add(cellView);

					Grid.SetRow(cellView, 0);
					Grid.SetColumn(cellView, col);
				}

				//
				// Add data rows.
				//
				foreach (var row in szWorkGroupRows)
				{
					RowDefinition row2 = new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) };
					grid.RowDefinitions.Add(row2);

					int col = 0;
					// Only the first cell gets a label, but col still counts every cell, and the
					// switch is placed in the column that count reaches.
					foreach (var cellData in row)
					{
						if (col == 0)
						{
							var cellView = new StackLayout();
							var cellText = new Label()
							{
								TextColor = Colors.Black,
								Margin = new Thickness(0),
								BackgroundColor = Colors.White,
								VerticalTextAlignment = TextAlignment.Center,
								HorizontalTextAlignment = TextAlignment.Start,
								Text = cellData
							};
							var cellBorder = new Frame()
							{
								HorizontalOptions = LayoutOptions.Fill,
								BorderColor = Colors.Black,
								BackgroundColor = Colors.White,
								Margin = new Thickness(1),
								Padding = new Thickness(10)
							};
							cellBorder.Content = cellText;
							cellView.Children.Add(cellBorder);
							grid.Children.Add(cellView);

							Grid.SetRow(cellView, nextRow);
							Grid.SetColumn(cellView, col);
						}
						col++;
					}

					var switchCell = new StackLayout();
					MySwitch sw = new MySwitch();
					sw.szTag = row[0];
					// The switch is pre-set before the Toggled handler is attached, so this step
					// does not change the shared list.
					foreach(string entry in App.mp.selectedWorkGroups)
					{
						if(entry == row[0])
							sw.IsToggled = true;
					}
					sw.Toggled += (sender, args) =>
					{
						Boolean bNotFound = true;
						// The handler treats each toggle as a flip. It removes the first matching
						// entry if there is one, and otherwise adds the tag. It never reads
						// IsToggled.
						for (int i = 0; i < App.mp.selectedWorkGroups.Count; i++)
						{
							if(App.mp.selectedWorkGroups[i] == ((MySwitch)sender).szTag)
							{
								App.mp.selectedWorkGroups.RemoveAt(i);
								bNotFound = false;
								break;
							}
						}
						if(bNotFound == true)	// Not found so add it.
							App.mp.selectedWorkGroups.Add(((MySwitch)sender).szTag);

						//
						// Set pref.
						//
						string szSet = "";
						foreach(string entry in App.mp.selectedWorkGroups)
						{
							szSet += entry + ";;;";
						}
						Microsoft.Maui.Storage.Preferences.Default.Set("WorkGroups", szSet);
					};

					switchCell.Children.Add(sw);
					grid.Children.Add(switchCell);

					Grid.SetRow(switchCell, nextRow);
					Grid.SetColumn(switchCell, col);
					col++;

					nextRow++;
				}

				grid.BatchCommit();

			// The scroll view is re-measured so it sizes to the newly added grid.
			mainPanel.Children.Add(grid);
			((IView)myscroll).InvalidateMeasure();
			}
		}
		// Returns true on every path, including a null or empty reply.
		return true;
	}
}
