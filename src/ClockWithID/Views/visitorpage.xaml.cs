/*
 * Runs a visitor sign-in or sign-out screen. The constructor asks the server for visitor rows
 * through App.mp, HandleReturnInfo fills the cbVisitors picker from the reply, and the selection
 * handler shows the chosen row's details. Saving reads the visitor and employee ids from the
 * chosen row, tries a short location fix, and sends one encrypted clocking request whose reply
 * goes to HandleClock. Picker indexes map to rows of visits with an offset of 2 for "In" and 1
 * otherwise, because of the placeholder entries at the top. The server version in
 * App.mp.m_szServiceVer picks the request names and whether the health and safety switch is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System.Security.Cryptography;
using static System.Net.Mime.MediaTypeNames;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Devices.Sensors;
using System.Reflection.Metadata;

namespace ClockWithID.Views;

public partial class visitorpage : ContentPage
{
	/// <summary>
	/// Rows from the last visitor data reply: column 0 name, 1 visitor id, 2 to 6 address lines, 7
	/// phone, 8 email, 9 staff phone, 10 who is visited, 11 employee id, and where present 12
	/// organisation and 13 a health and safety flag. It is null until the first reply arrives.
	/// </summary>
	private string[][] visits;
	/// <summary>
	/// For the special-cased customer in sign-in, the picker index the added visitor's row would
	/// have if every row were listed, so the row is this value minus 2; 0 means none. It is reset
	/// to 0 on each reply.
	/// </summary>
	private int m_nAddedVisitorIndex;
	/// <summary>
	/// Decides the picker layout and is sent as the direction; only "In" is tested, so any other
	/// value behaves as sign-out.
	/// </summary>
	private string m_dirn = "In";
	/// <summary>
	/// Name to preselect when the next visitor list is built; HandleReturnInfo clears it
	/// afterwards.
	/// </summary>
	public string addedVisitor = "";
	public visitorpage(string dirn)
    {
        // InitializeComponent must run first, because BrandPage and the health and safety controls
        // use the controls it creates.
        InitializeComponent();
		m_dirn = dirn;
        BrandPage();

        //Disable back ability
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

		//Get visitor details
        if (App.mp.Int32Parse(App.mp.m_szServiceVer) > 1035)
        {
            // e.g. version 1036 asks for WindowsCEVisitorData3 and keeps the switch; 1035 asks for
            // WindowsCEVisitorData2 and 1034 or lower for WindowsCEVisitorData, both hiding the
            // switch.
            App.mp.CallServerFunctionRetry("WindowsCEVisitorData3", false,
                HandleReturnInfo, HandleFail, true, this);
        }
        else if (App.mp.Int32Parse(App.mp.m_szServiceVer) > 1034)
        {
            App.mp.CallServerFunctionRetry("WindowsCEVisitorData2", false,
                HandleReturnInfo, HandleFail, true, this);
			lbHealthAndSafety.IsVisible = false;
			swHealthAndSafety.IsVisible = false;
        }
        else
        {
            App.mp.CallServerFunctionRetry("WindowsCEVisitorData", false,
                HandleReturnInfo, HandleFail, true, this);
			lbHealthAndSafety.IsVisible = false;
			swHealthAndSafety.IsVisible = false;
        }
    }
    /// <summary>
    /// Shows the company name and colours both buttons from the hex string in App.mp.m_szColour;
    /// their text is set to black whatever that colour is.
    /// </summary>
    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnSave.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);
        btnCancel.BackgroundColor = Microsoft.Maui.Graphics.Color.FromHex(App.mp.m_szColour);

        btnSave.TextColor = Colors.Black;
        btnCancel.TextColor = Colors.Black;
    }
	/// <summary>
	/// The picker keeps whatever it held before the failed request.
	/// </summary>
	public bool HandleFail(FailData fd)
    {
        DisplayAlert("Communications Problem", "Customer server not found", "Close");
        return true;
    }
	/// <summary>
	/// A null reply leaves everything, addedVisitor included, untouched. In "In" mode index 0 is
	/// the placeholder and 1 is "&lt;Not in List&gt;", so row i sits at index i+2; otherwise row i
	/// sits at i+1.
	/// </summary>
	public bool HandleReturnInfo(string szIn)
	{
		if(szIn != null)
		{
			m_nAddedVisitorIndex = 0;
			cbVisitors.Items.Clear();
			cbVisitors.Items.Add("<Select Visitor>");
			if(m_dirn == "In")
				cbVisitors.Items.Add("<Not in List>");
			cbVisitors.SelectedIndex = 0;

			visits = App.mp.getReturnedRows(szIn);

			// n is the next picker index to fill, and n2 the index the current row would take if
			// every row were listed; both start at 2.
			int n = 2;
			int n2 = 2;
			//Special handling for one customer
			if(App.mp.m_szName == "DraraLix (Hull) Ltd")
			{
				// For this customer, sign-out lists every row, but sign-in lists only rows named
				// addedVisitor. e.g. if row 3 matches, it is listed and selected at index 2, and
				// m_nAddedVisitorIndex becomes 5, so visits[5 - 2] is that row.
				foreach (string[] sz in visits)
				{
					if (m_dirn != "In")
					{
						cbVisitors.Items.Add(sz[0]);
					}
					else
					{
						if (sz[0] == addedVisitor)
						{
							cbVisitors.Items.Add(sz[0]);
							m_nAddedVisitorIndex = n2;
							cbVisitors.SelectedIndex = n;
							n += 1;
						}
					}
					n2 += 1;
				}
			}
			else
			{
				// Lists every row in reply order; a row whose name equals addedVisitor is selected
				// at index n.
				foreach (string[] sz in visits)
				{
					cbVisitors.Items.Add(sz[0]);
					if(sz[0] == addedVisitor)
					{
						cbVisitors.SelectedIndex = n;
					}
					n += 1;
				}
			}
			// Cleared so that a later reply does not select the same visitor again.
			addedVisitor = "";
		}
		return true;
	}    
    private async Task VisitorLoginTapped()
	{
		// Taken at the tap, before the location wait, so the time sent does not include that
		// delay.
		DateTime dt = DateTime.Now;
		string vid = "";
		string eid = "";
		// "1" or "0" from the switch; only requests to servers over 1035 include it.
		string hs = "0";
		if (swHealthAndSafety.IsToggled)
			hs = "1";
		if (m_dirn == "In")
		{
			// Indexes 0 and 1 are the placeholder and "<Not in List>", so only 2 or more is a
			// visitor.
			if(cbVisitors.SelectedIndex < 2)
			{
				await DisplayAlert("Clock In", "Please select a visitor", "Close");
				return;
			}
			//Special handling for one customer
			if (App.mp.m_szName == "DraraLix (Hull) Ltd")
			{
				// After a visitor has been added for this customer, the row comes from
				// m_nAddedVisitorIndex instead of the picker, because only that one row is listed.
				if (m_nAddedVisitorIndex > 0)
				{
					vid = visits[m_nAddedVisitorIndex - 2][1];
					eid = visits[m_nAddedVisitorIndex - 2][11];
				}
				else
				{
					vid = visits[cbVisitors.SelectedIndex - 2][1];
					eid = visits[cbVisitors.SelectedIndex - 2][11];
				}

			}
			else
			{
				// e.g. picker index 4 reads visits[2]: column 1 gives the visitor id and column 11
				// the employee id.
				vid = visits[cbVisitors.SelectedIndex - 2][1];
				eid = visits[cbVisitors.SelectedIndex - 2][11];
			}
		}
		else
		{
			// Sign-out has only the one placeholder, so rows start at index 1.
			if (cbVisitors.SelectedIndex < 1)
			{
				await DisplayAlert("Clock In", "Please select a visitor", "Close");
				return;
			}
			//Special handling for one customer
			if (App.mp.m_szName == "DraraLix (Hull) Ltd")
			{
				if (m_nAddedVisitorIndex > 0)
				{
					vid = visits[m_nAddedVisitorIndex - 1][1];
					eid = visits[m_nAddedVisitorIndex - 1][11];
				}
				else
				{
					vid = visits[cbVisitors.SelectedIndex - 1][1];
					eid = visits[cbVisitors.SelectedIndex - 1][11];
				}
			}
			else
			{
				vid = visits[cbVisitors.SelectedIndex - 1][1];
				eid = visits[cbVisitors.SelectedIndex - 1][11];
			}
		}
		try
		{
			// Waits at most three seconds for a high-accuracy fix; a null result or any exception
			// falls back to sending blank coordinates.
			Location loc = await Geolocation.GetLocationAsync(new GeolocationRequest
			{
				DesiredAccuracy = GeolocationAccuracy.High,
				Timeout = TimeSpan.FromSeconds(3)
			});

			if (loc != null)
			{
				// The fix's own timestamp, in local time, is sent as geotime next to the tap time.
				DateTime dt2 = loc.Timestamp.DateTime.ToLocalTime();
				if (App.mp.Int32Parse(App.mp.m_szServiceVer) > 1035)
                {
                    // Servers over 1035 take NewVisitorClocking2, which adds hs; each value goes
                    // through App.Encrypt, and times use the yyyy-MM-dd HH:mm:ss format.
                    App.mp.CallServerFunctionRetry("NewVisitorClocking2?time=" + App.Encrypt(dt.ToString("yyyy-MM-dd HH:mm:ss")) +
                        "&visitorid=" + App.Encrypt(vid) + "&term=" + App.Encrypt(App.mp.m_szUnit) + "&direction=" + App.Encrypt(m_dirn) +
                            "&empid=" + App.Encrypt(eid)
                            + "&latitude=" + App.Encrypt(loc.Latitude.ToString()) + "&longitude=" + App.Encrypt(loc.Longitude.ToString()) + "&geotime=" +
                            App.Encrypt(dt2.ToString("yyyy-MM-dd HH:mm:ss")) + "&hs=" + App.Encrypt(hs), false,
                        HandleClock, HandleClockFail, false, this);
                }
                else
                {
                    App.mp.CallServerFunctionRetry("NewVisitorClocking?time=" + App.Encrypt(dt.ToString("yyyy-MM-dd HH:mm:ss")) +
                        "&visitorid=" + App.Encrypt(vid) + "&term=" + App.Encrypt(App.mp.m_szUnit) + "&direction=" + App.Encrypt(m_dirn) +
                            "&empid=" + App.Encrypt(eid)
                            + "&latitude=" + App.Encrypt(loc.Latitude.ToString()) + "&longitude=" + App.Encrypt(loc.Longitude.ToString()) + "&geotime=" +
                            App.Encrypt(dt2.ToString("yyyy-MM-dd HH:mm:ss")), false,
                        HandleClock, HandleClockFail, false, this);
                }
			}
			else
			{
				// Without a fix, latitude and longitude are each an encrypted single space, and
				// geotime is the current time.
				DateTime dt2 = DateTime.Now;
				if (App.mp.Int32Parse(App.mp.m_szServiceVer) > 1035)
                {
                    App.mp.CallServerFunctionRetry("NewVisitorClocking2?time=" + App.Encrypt(dt.ToString("yyyy-MM-dd HH:mm:ss")) +
                        "&visitorid=" + App.Encrypt(vid) + "&term=" + App.Encrypt(App.mp.m_szUnit) + "&direction=" + App.Encrypt(m_dirn) +
                            "&empid=" + App.Encrypt(eid)
                            + "&latitude=" + App.Encrypt(" ") + "&longitude=" + App.Encrypt(" ") + "&geotime=" +
                            App.Encrypt(dt2.ToString("yyyy-MM-dd HH:mm:ss")) + "&hs=" + App.Encrypt(hs), false,
                        HandleClock, HandleClockFail, false, this);
                }
                else
                {
                    App.mp.CallServerFunctionRetry("NewVisitorClocking?time=" + App.Encrypt(dt.ToString("yyyy-MM-dd HH:mm:ss")) +
                        "&visitorid=" + App.Encrypt(vid) + "&term=" + App.Encrypt(App.mp.m_szUnit) + "&direction=" + App.Encrypt(m_dirn) +
                            "&empid=" + App.Encrypt(eid)
                            + "&latitude=" + App.Encrypt(" ") + "&longitude=" + App.Encrypt(" ") + "&geotime=" +
                            App.Encrypt(dt2.ToString("yyyy-MM-dd HH:mm:ss")), false,
                        HandleClock, HandleClockFail, false, this);
                }
			}
		}
		catch
		{
			// Any exception from the location request ends here and sends the same blank-location
			// request as a null fix.
			DateTime dt2 = DateTime.Now;
            if (App.mp.Int32Parse(App.mp.m_szServiceVer) > 1035)
            {
                App.mp.CallServerFunctionRetry("NewVisitorClocking2?time=" + App.Encrypt(dt.ToString("yyyy-MM-dd HH:mm:ss")) +
					"&visitorid=" + App.Encrypt(vid) + "&term=" + App.Encrypt(App.mp.m_szUnit) + "&direction=" + App.Encrypt(m_dirn) +
                        "&empid=" + App.Encrypt(eid)
                        + "&latitude=" + App.Encrypt(" ") + "&longitude=" + App.Encrypt(" ") + "&geotime=" +
                        App.Encrypt(dt2.ToString("yyyy-MM-dd HH:mm:ss")) + "&hs=" + App.Encrypt(hs), false,
                    HandleClock, HandleClockFail, false, this);
            }
            else
            {
                App.mp.CallServerFunctionRetry("NewVisitorClocking?time=" + App.Encrypt(dt.ToString("yyyy-MM-dd HH:mm:ss")) +
					"&visitorid=" + App.Encrypt(vid) + "&term=" + App.Encrypt(App.mp.m_szUnit) + "&direction=" + App.Encrypt(m_dirn) +
                        "&empid=" + App.Encrypt(eid)
                        + "&latitude=" + App.Encrypt(" ") + "&longitude=" + App.Encrypt(" ") + "&geotime=" +
						App.Encrypt(dt2.ToString("yyyy-MM-dd HH:mm:ss")), false,
                    HandleClock, HandleClockFail, false, this);
            }
		}
	}
    /// <summary>
    /// A reply that starts with "OK" shows an arrival or departure message and closes the page. Any
    /// other reply, including one shorter than two characters, shows the server alert and keeps the
    /// page open.
    /// </summary>
    public bool HandleClock(string szIn)
	{
		if(szIn.Length >= 2)
		{
			if (szIn.Substring(0, 2) == "OK")
			{
				if(m_dirn == "In")
					DisplayAlert("Visitor", "Arrival Logged", "Close");
				else
					DisplayAlert("Visitor", "Departure Logged", "Close");
				Navigation.PopAsync();
			}
			else
			{
                DisplayAlert("Communications Problem", "Customer server not found", "Close");
            }
		}
		else
		{
            DisplayAlert("Communications Problem", "Customer server not found", "Close");
        }

        return true;
    }
    /// <summary>
    /// Keeps the page open so the user can try again.
    /// </summary>
    public bool HandleClockFail(FailData fd)
    {
        DisplayAlert("Communications Problem", "Customer server not found", "Close");
        return true;
    }
	/// <summary>
	/// async void because it is an event handler; it awaits the whole clocking.
	/// </summary>
	async void Save_Tapped(object sender, EventArgs e)
	{
		await VisitorLoginTapped();
	}
	/// <summary>
	/// Leaves the page without sending anything.
	/// </summary>
	void Cancel_Tapped(object sender, EventArgs e)
	{
		Navigation.PopAsync();
	}

    /// <summary>
    /// Shows the chosen row's details, and sets the health and safety switch from column 13 when
    /// the row has at least 14 columns; in sign-in, choosing "&lt;Not in List&gt;" opens a
    /// visitoradd page that is given this page.
    /// </summary>
    private void cbVisitors_SelectedIndexChanged(object sender, EventArgs e)
    {
		if(m_dirn == "In")
		{
			//Special handling for one customer: its only visitor listed is the row m_nAddedVisitorIndex - 2
			int nRow = (App.mp.m_szName == "DraraLix (Hull) Ltd" && m_nAddedVisitorIndex > 0) ? m_nAddedVisitorIndex - 2 : cbVisitors.SelectedIndex - 2;
			// The bounds check uses the picker index even when nRow comes from
			// m_nAddedVisitorIndex.
			if(cbVisitors.SelectedIndex > 1 && cbVisitors.SelectedIndex - 2 < visits.Count())
			{
				lblVisitorNotes.Text = "Name: " + visits[nRow][0] + "\r\n";
				// Organisation is shown only when the row has a thirteenth column.
				if(visits[nRow].Count() >= 13)
					lblVisitorNotes.Text += "Organisation: " + visits[nRow][12] + "\r\n";
				lblVisitorNotes.Text += "Address: " + visits[nRow][2] + "\r\n";
				lblVisitorNotes.Text += visits[nRow][3] + "\r\n";
				lblVisitorNotes.Text += visits[nRow][4] + "\r\n";
				lblVisitorNotes.Text += visits[nRow][5] + "\r\n";
				lblVisitorNotes.Text += visits[nRow][6] + "\r\n";
				lblVisitorNotes.Text += "Phone: " + visits[nRow][7] + "\r\n";
				lblVisitorNotes.Text += "Email: " + visits[nRow][8] + "\r\n";
				lblVisitorNotes.Text += "Visiting: " + visits[nRow][10] + "\r\n";
				lblVisitorNotes.Text += "Staff Phone: " + visits[nRow][9] + "\r\n";
				if (visits[nRow].Count() >= 14)
				{
					if (visits[nRow][13] == "1")
						swHealthAndSafety.IsToggled = true;
					else
						swHealthAndSafety.IsToggled = false;
				}
			}
			else
			{
				// Index 1 is "<Not in List>", and index 0 or none clears the details.
				if(cbVisitors.SelectedIndex == 1)
				{
					Navigation.PushAsync(new visitoradd(this));
					lblVisitorNotes.Text = "";
				}
				else
					lblVisitorNotes.Text = "";
			}
		}
		else
		{
			// e.g. index 3 in sign-out shows visits[2]; index 0 or past the end clears the
			// details.
			if(cbVisitors.SelectedIndex > 0 && cbVisitors.SelectedIndex - 1 < visits.Count())
			{
				lblVisitorNotes.Text = "Name: " + visits[cbVisitors.SelectedIndex - 1][0] + "\r\n";
				if(visits[cbVisitors.SelectedIndex - 1].Count() >= 13)
					lblVisitorNotes.Text += "Organisation: " + visits[cbVisitors.SelectedIndex - 1][12] + "\r\n";
				lblVisitorNotes.Text += "Address: " + visits[cbVisitors.SelectedIndex - 1][2] + "\r\n";
				lblVisitorNotes.Text += visits[cbVisitors.SelectedIndex - 1][3] + "\r\n";
				lblVisitorNotes.Text += visits[cbVisitors.SelectedIndex - 1][4] + "\r\n";
				lblVisitorNotes.Text += visits[cbVisitors.SelectedIndex - 1][5] + "\r\n";
				lblVisitorNotes.Text += visits[cbVisitors.SelectedIndex - 1][6] + "\r\n";
				lblVisitorNotes.Text += "Phone: " + visits[cbVisitors.SelectedIndex - 1][7] + "\r\n";
				lblVisitorNotes.Text += "Email: " + visits[cbVisitors.SelectedIndex - 1][8] + "\r\n";
				lblVisitorNotes.Text += "Visiting: " + visits[cbVisitors.SelectedIndex - 1][10] + "\r\n";
				lblVisitorNotes.Text += "Staff Phone: " + visits[cbVisitors.SelectedIndex - 1][9] + "\r\n";
				if (visits[cbVisitors.SelectedIndex - 1].Count() >= 14)
				{
					if (visits[cbVisitors.SelectedIndex - 1][13] == "1")
						swHealthAndSafety.IsToggled = true;	
					else
						swHealthAndSafety.IsToggled = false;
				}
			}
			else
				lblVisitorNotes.Text = "";
		}
    }
}
