/*
 * Loads a list of areas from the server and shows each one as a row with its name and an on/off
 * switch. The constructor styles the page and asks for "GetAreas", passing HandleReturn and
 * HandleFail as callbacks. HandleReturn builds a two-column grid with a header row and then one
 * row for each returned record. Each switch starts from the shared App.mp.selectedAreas list, and
 * flipping it adds or removes that area in the list and saves the whole list to preferences under
 * "Areas".
 */
using Plugin.Maui.Audio;

namespace ClockWithID.Views;

public partial class areas : ContentPage
{
    /// <summary>
    /// Rows from the last server reply, one string array per area; only the first field is shown
    /// and used as the area's key.
    /// </summary>
    string[][] szAreaRows;
    
    public areas()
	{
		InitializeComponent();
        BrandPage();

        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

        App.mp.CallServerFunctionRetry("GetAreas", false, HandleReturn, HandleFail, true, this);
    }

    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        // The same colour string is also read with Color.FromArgb for the header frames, so both
        // must accept its format.
        btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnCancel.TextColor = Colors.Black;
    }

    void Cancel_Tapped(System.Object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }


    public Boolean HandleFail(FailData fd)
    {
        // The alert text is the same whatever the FailData holds.
        DisplayAlert("Communications Problem", "Customer server not found", "Close");
        return true;
    }

    public Boolean HandleReturn(String szIn)
    {
        // A null reply builds nothing, and the page stays empty.
        if (szIn != null)
        {
            szAreaRows = App.mp.getReturnedRows(szIn);

            // With zero rows, not even the header row is added.
            if (szAreaRows.Length>0)
            {
                // Data rows start at 1 because row 0 holds the headers.
                int row = 1;
                Grid myGrid = new Grid();

                myGrid.BatchBegin();
                myGrid.Margin = new Thickness(0);
                myGrid.RowSpacing = 6;
                myGrid.ColumnSpacing = 6;
                myGrid.Padding = new Thickness(0);
                RowDefinition rd0 = new RowDefinition();
                rd0.Height = new GridLength(1, GridUnitType.Star);
                myGrid.RowDefinitions.Add(rd0);

                string[] headers = new string[] { "Name", "Selected"};
                // Each pass adds one star-width column, so after this loop the grid has exactly
                // two equal columns: name and switch.
                for (int x = 0; x < 2; x++)
                {
                    StackLayout mySL = new StackLayout();
                    Frame myFrameH = new Frame();
                    myFrameH.HorizontalOptions = LayoutOptions.Fill;
                    myFrameH.BackgroundColor = Color.FromArgb(App.mp.m_szColour);
                    myFrameH.BorderColor = Colors.Black;
                    myFrameH.Margin = new Thickness(1);
                    myFrameH.Padding = new Thickness(10);
                    Label lblHeadH = new Label();
                    lblHeadH.TextColor = Colors.Black;
                    lblHeadH.Margin = new Thickness(0);

                    ColumnDefinition cd0 = new ColumnDefinition();
                    cd0.Width = new GridLength(1, GridUnitType.Star);
                    myGrid.ColumnDefinitions.Add(cd0);

                    lblHeadH.VerticalTextAlignment = TextAlignment.Center;
                    lblHeadH.FontAttributes = FontAttributes.Bold;
                    lblHeadH.HorizontalTextAlignment = TextAlignment.Start;
                    lblHeadH.HorizontalOptions = LayoutOptions.FillAndExpand;
                    lblHeadH.Text = headers[x];
                    myFrameH.Content = lblHeadH;
                    
                    mySL.Children.Add(myFrameH);
                    myGrid.Children.Add(mySL);
                    Grid.SetRow(mySL, 0);
                    Grid.SetColumn(mySL, x);
                }

                foreach (String[] curr in szAreaRows)
                {
                    rd0 = new RowDefinition();
                    rd0.Height = new GridLength(1, GridUnitType.Star);
                    myGrid.RowDefinitions.Add(rd0);
                    int col = 0;
                    foreach (String field in curr)
                    {
                        // Only the first field gets a label. Later fields are only counted, so
                        // after this loop col equals the number of fields.
                        if (col == 0)
                        {
                            StackLayout mySL = new StackLayout();
                            Label myLabel = new Label();
                            myLabel.TextColor = Colors.Black;
                            myLabel.Margin = new Thickness(0);
                            Frame myFrame = new Frame();
                            myFrame.HorizontalOptions = LayoutOptions.Fill;
                            myFrame.BorderColor = Colors.Black;
                            myFrame.BackgroundColor = Colors.White;
                            myFrame.Margin = new Thickness(1);
                            myFrame.Padding = new Thickness(10);
                            myLabel.BackgroundColor = Colors.White;

                            myLabel.VerticalTextAlignment = TextAlignment.Center;
                            myLabel.HorizontalTextAlignment = TextAlignment.Start;
                            myLabel.Text = field;
                            myFrame.Content = myLabel;
                            mySL.Children.Add(myFrame);
                            myGrid.Children.Add(mySL);
                            Grid.SetRow(mySL, row);
                            Grid.SetColumn(mySL, col);
                        }
                        col++;
                    }
                    StackLayout mySL2 = new StackLayout();
                    MySwitch mySW = new MySwitch();
                    // The tag carries the area key into the Toggled handler, which reads it back
                    // from the sender.
                    mySW.szTag = curr[0];
                    // IsToggled is set before the handler is attached, so this starting state does
                    // not change the list or the saved preference.
                    foreach(String entry in App.mp.selectedAreas)
                    {
                        if (entry == curr[0])
                        {
                            mySW.IsToggled = true;
                        }
                    }
                    mySW.Toggled += (sender, args) =>
                    {
                        // The handler does not read IsToggled. It flips list membership: it
                        // removes the first matching entry if one is found, or adds the tag
                        // otherwise.
                        Boolean bNotFound = true;
                        for(int ptr=0; ptr < App.mp.selectedAreas.Count; ptr++)
                        {
                            if(App.mp.selectedAreas[ptr] == ((MySwitch)sender).szTag)
                            {
                                App.mp.selectedAreas.RemoveAt(ptr);
                                bNotFound = false;
                                break;
                            }
                        }
                        if (bNotFound)
                        {
                            App.mp.selectedAreas.Add(((MySwitch)sender).szTag);
                        }

                        // Every entry is followed by ";;;". For example, ["North", "East"] becomes
                        // "North;;;East;;;".
                        String szSet = "";
                        foreach(String entry in App.mp.selectedAreas)
                        {
                            szSet += entry + ";;;";

                        }

                        Preferences.Default.Set("Areas", szSet);
                  
                    };
                    mySL2.Children.Add(mySW);
                    myGrid.Children.Add(mySL2);
                    Grid.SetRow(mySL2, row);
                    // The switch goes in the column after the last field. For a one-field row,
                    // that is column 1, under "Selected".
                    Grid.SetColumn(mySL2, col);
                    col++;
                    row++;
                    
                }
                // Layout changes are held between BatchBegin and BatchCommit. The grid is then
                // added to the page, and the scroll view is told to measure again so it takes in
                // the new content.
                myGrid.BatchCommit();
                mainPanel.Children.Add(myGrid);
                myscroll.InvalidateMeasure();

            }
        }
        return true;
    }
}
