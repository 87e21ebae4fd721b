/*
 * Asks the user to confirm a clock in or out for one employee ID and direction, then sends that
 * clocking to the server. The constructor builds the prompt in one of two ways: if
 * m_nDirectionCheck is 1 it asks the server and HandleReturnInfo reads the reply, otherwise it
 * looks the ID up in the stored "Employees" rows. Both ways disable the button for the opposite
 * direction. A tap goes through LoginTapped, which attaches a location when one is available.
 * HandleClock or HandleClockFail then returns to the main page, and a failed send is queued for a
 * later resend.
 */
using System.Reflection;
using Microsoft.Maui.Controls.Xaml;
using Plugin.Maui.Audio;

namespace ClockWithID.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class clockingconfirm : ContentPage
{
	private readonly IAudioManager audioManager;
	/// <summary>
	/// Clocking time, set again in the constructor when the page opens. LoginTapped sends it as
	/// wandtime, so the recorded time is when the page opened, not when a button was tapped.
	/// </summary>
	DateTime m_dt = DateTime.Now;
    string m_OnlineID = "";
    string m_dirn = "";

    public clockingconfirm(string OnlineID, string dirn, IAudioManager audioManager)
	{
        InitializeComponent();

        // Must come after InitializeComponent, because it sets properties on the labels and
        // buttons that call creates.
        BrandPage();

		NavigationPage.SetHasNavigationBar(this, false);
		NavigationPage.SetHasBackButton(this, false);
        m_dt = DateTime.Now;
        m_OnlineID = OnlineID;
        m_dirn = dirn;

        this.audioManager = audioManager;

        // Server-side check: the ID, the time and the direction are each encrypted, the reply goes
        // to HandleReturnInfo and a failure goes to HandleFail.
        if ( App.mp.m_nDirectionCheck == 1 )
        {
            App.mp.CallServerFunctionRetry("GetClockingInformationEx?ID=" + App.Encrypt(OnlineID) + "&date=" + App.Encrypt(m_dt.ToString("dd/MM/yyyy HH:mm")) + "&dirn=" + App.Encrypt(dirn), false, HandleReturnInfo, HandleFail, true, this);
        }
        else
        {
            // Local lookup: column 4 holds the ID and the name is column 2 followed by column 1.
            // If no row matches, the label keeps its XAML text and both buttons stay enabled. If
            // several rows match, the last one sets the message.
            string[][] rows = App.mp.getReturnedRows(Preferences.Default.Get<string>("Employees", "", null));
            if (rows != null && rows.Length > 0)
            {
                foreach (var row in rows)
                {
                    if (row[4] == m_OnlineID)
                    {
                        string dtTime = DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                        string employeeName = row[2] + " " + row[1];
                        string message = "Please Confirm: " + employeeName + " is clocking " + dirn + " at " + dtTime;
                        lblMessage.Text = message;
                        // For "Out" or "Departed" only btnOut stays usable; any other direction
                        // leaves only btnLogin usable.
                        if (m_dirn == "Out" || m_dirn == "Departed")
                            btnLogin.IsEnabled = false;
                        else btnOut.IsEnabled = false;
                    }
                }
            }
        }
    }

    public bool HandleFail(FailData fd)
    {
        // The alert is not awaited; returning true ends the handling.
        DisplayAlert("Communications Problem", "Customer server not found", "Close");
        return true;
    }

    Stream GetStreamFromFile(string filename)
    {
        var assembly = typeof(App).GetTypeInfo().Assembly;
        var stream = assembly.GetManifestResourceStream("ClockWithID.Resources.error.wav");
        return stream;
    }
    /// <summary>
    /// Plays only when m_nSound is 1; callers do not await it.
    /// </summary>
    public async void PlaySound()
    {
        if (App.mp.m_nSound == 1)
        {
            var player = audioManager.CreatePlayer(await Microsoft.Maui.Storage.FileSystem.OpenAppPackageFileAsync("error.wav"));
            if (player != null)
            {
                player.Play();
            }
        }
    }

    /// <summary>
    /// Expects fields split by ";;;": the text before the first marker is ignored, the message
    /// comes next, then a success flag. For "x;;;Already in;;;no;;;" the message is "Already in"
    /// and the flag is "no". With fewer than three markers the page is left unchanged.
    /// </summary>
    public bool HandleReturnInfo(string szIn)
    {
        if (szIn != null)
        {
            int nPos = szIn.IndexOf(";;;");
            if (nPos >= 0)
            {
                int npos2 = szIn.IndexOf(";;;", nPos + 3);
                if (npos2 >= 0)
                {
                    string szMessage = szIn.Substring(nPos + 3, npos2 - nPos - 3);
                    int npos3 = szIn.IndexOf(";;;", npos2 + 3);
                    if (npos3 >= 0)
                    {
                        string szSuccess = szIn.Substring(npos2 + 3, npos3 - npos2 - 3);

                        // "no" disables a button as the local lookup does; any other flag plays
                        // the error sound and leaves both buttons enabled.
                        if (szSuccess == "no")
                        {
                            lblMessage.Text = szMessage;
                            if (m_dirn == "Out" || m_dirn == "Departed")
                                btnLogin.IsEnabled = false;
                            else btnOut.IsEnabled = false;
                        }
                        else
                        {
                            PlaySound();
                            lblMessage.Text = szMessage;
                        }
                    }
                }
            }
        }
        return true;
    }

    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnOut.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);

        btnLogin.TextColor = Colors.Black;
        btnOut.TextColor = Colors.Black;
        btnBack.TextColor = Colors.Black;
    }

    private void Back_Tapped(object sender, EventArgs e)
    {
        App.SetMainPage();
    }

    private async System.Threading.Tasks.Task LoginTapped(string dirn)
    {
        // Both buttons are disabled before the location await, so a second tap cannot start
        // another send.
        btnLogin.IsEnabled = false;
        btnOut.IsEnabled = false;
        try
        {
            // The location request waits at most 3 seconds at high accuracy. When there is no fix
            // or the call throws, the same request is sent with single-space coordinates and the
            // current time as geotime.
            Location location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.High, TimeSpan.FromSeconds(3)));
            if (location != null)
            {
                // With a fix, geotime is the fix's own timestamp in local time, not the time the
                // request was sent.
                DateTime dateTime = location.Timestamp.DateTime.ToLocalTime();
                App.mp.CallServerFunctionRetry("AndroidFixedClockWithClientAndLocation2?wandtime=" + App.Encrypt(m_dt.ToString("yyyy-MM-dd HH:mm:ss")) + "&wandID=" + App.Encrypt(App.mp.m_szUnit) + "&buttonID=" + App.Encrypt(m_OnlineID) + "&direction=" + App.Encrypt(dirn) + "&clientid=" + App.Encrypt(App.mp.m_szClient)
                            + "&latitude=" + App.Encrypt(location.Latitude.ToString()) + "&longitude=" + App.Encrypt(location.Longitude.ToString()) + "&geotime=" + App.Encrypt(dateTime.ToString("yyyy-MM-dd HH:mm:ss")) + "&appid=" + App.Encrypt("CID " + App.mp.m_szID + " - " + App.mp.m_szUnique), false, HandleClock, HandleClockFail, false, this);

            }
            else
            {
                DateTime dtNow = DateTime.Now;
                App.mp.CallServerFunctionRetry("AndroidFixedClockWithClientAndLocation2?wandtime=" + App.Encrypt(m_dt.ToString("yyyy-MM-dd HH:mm:ss")) + "&wandID=" + App.Encrypt(App.mp.m_szUnit) + "&buttonID=" + App.Encrypt(m_OnlineID) + "&direction=" + App.Encrypt(dirn) + "&clientid=" + App.Encrypt(App.mp.m_szClient)
                    + "&latitude=" + App.Encrypt(" ") + "&longitude=" + App.Encrypt(" ") + "&geotime=" + App.Encrypt(dtNow.ToString("yyyy-MM-dd HH:mm:ss")) + "&appid=" + App.Encrypt("CID " + App.mp.m_szID + " - " + App.mp.m_szUnique), false, HandleClock, HandleClockFail, false, this);
            }
        }
        catch
        {
            DateTime dtNow = DateTime.Now;
            App.mp.CallServerFunctionRetry("AndroidFixedClockWithClientAndLocation2?wandtime=" + App.Encrypt(m_dt.ToString("yyyy-MM-dd HH:mm:ss")) + "&wandID=" + App.Encrypt(App.mp.m_szUnit) + "&buttonID=" + App.Encrypt(m_OnlineID) + "&direction=" + App.Encrypt(dirn) + "&clientid=" + App.Encrypt(App.mp.m_szClient)
                            + "&latitude=" + App.Encrypt(" ") + "&longitude=" + App.Encrypt(" ") + "&geotime=" + App.Encrypt(dtNow.ToString("yyyy-MM-dd HH:mm:ss")) + "&appid=" + App.Encrypt("CID " + App.mp.m_szID + " - " + App.mp.m_szUnique), false, HandleClock, HandleClockFail, false, this);
        }
    }

    public bool HandleClock(string szIn)
    {
        // A reply shorter than two characters does nothing, so the page stays open with both
        // buttons disabled.
        if (szIn.Length >= 2)
        {
            // After an "OK" reply, clockings stored by HandleClockFail are reloaded and resent.
            if (szIn.Substring(0, 2) == "OK")
            {
                App.mp.LoadFailData();
                App.mp.SendFailData(this);
            }
            App.SetMainPage();
            App.ip.DisplaySave();
        }
        return true;
    }

    public bool HandleClockFail(FailData fd)
    {
        // Reloads the stored list before appending, so the save includes earlier failures as well
        // as this one.
        App.mp.LoadFailData();
        App.fds.Add(fd);
        App.mp.SaveFailData();
        App.SetMainPage();
        App.ip.DisplaySave();
        return true;
    }

    private void Login_Tapped(object sender, EventArgs e)
    {
        // "In" or "Out" pages send "In"; any other direction sends "Arrived". The task is not
        // awaited.
        if (m_dirn == "In" || m_dirn == "Out")
            LoginTapped("In");
        else LoginTapped("Arrived");
    }

    private void btnOut_Clicked(object sender, EventArgs e)
    {
        // Same mapping as Login_Tapped, giving "Out" or "Departed".
        if (m_dirn == "In" || m_dirn == "Out")
            LoginTapped("Out");
        else LoginTapped("Departed");
    }
}
