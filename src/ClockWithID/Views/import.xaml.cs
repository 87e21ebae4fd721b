/*
 * Imports a customer's tablet setup by ID. When the ID entry is completed or Save is tapped,
 * CallServerFunctionRetry shows a shared wait popup and posts the ID to a registration web
 * service. It then pulls the payload out from between ";;;" markers and passes it to HandleReturn.
 * HandleReturn splits it into fields and, through ForceSettings, stores them both in App.mp and in
 * Preferences, then re-brands this page, AboutPage and App.ip. Any network or parse failure goes
 * to HandleFail, which re-enables the entry and alerts the user.
 */
namespace ClockWithID.Views;

using System.Threading;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using Plugin.Maui.Audio;
using System;
using System.IO;
using System.Net;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class import : ContentPage
{
    public import()
    {
        InitializeComponent();
        // Branding reads App.mp's current name and colour, so it shows whatever is stored when the
        // page is built, before any import.
        BrandPage();

        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);
        // Pressing enter in the ID box starts the same import as Save. It also disables the box so
        // the ID cannot be resubmitted mid-request, and only HandleFail turns it back on.
        tbID.Completed += (sender, e ) =>
        {
            App.mp.CreateUniqueIdentifier();
            tbID.IsEnabled = false;
            string szCode = "";
            if (tbID.Text != null)
            {
                szCode = tbID.Text.Trim();
            }
            CallServerFunctionRetry(szCode, this);

        };
    }
    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnSave.TextColor = Colors.Black;
        btnCancel.TextColor = Colors.Black;
    }
    /// <summary>
    /// Same path as the Completed handler, except the entry stays enabled; a null entry text is
    /// sent as an empty ID.
    /// </summary>
    void Save_Tapped(object sender, EventArgs e)
    {
        App.mp.CreateUniqueIdentifier();
        string szCode = "";
        if( tbID.Text != null )
        {
            szCode = tbID.Text.Trim();
        }
         CallServerFunctionRetry(szCode,this);
    }
    void Cancel_Tapped(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }
    /// <summary>
    /// Always returns true; the alert is not awaited, so the caller continues while it is shown.
    /// </summary>
    public bool HandleFail()
    {
        tbID.IsEnabled = true;
        DisplayAlert("Communications Problem", "Customer server not found", "Close");
        return (true);
    }
    async void ShowToast(string message)
    {
        var cancellationTokenSource = new CancellationTokenSource();

        var toast = Toast.Make(message, CommunityToolkit.Maui.Core.ToastDuration.Short, 14);

        await toast.Show(cancellationTokenSource.Token);
    }
    /// <summary>
    /// A null reply pops the page silently. An empty reply, which the caller passes when the
    /// closing ";;;" marker is missing, counts as an unrecognised ID. Otherwise the first row's
    /// fields are mapped by fixed position into ForceSettings. Either way the page is popped.
    /// </summary>
    public bool HandleReturn(string szIn)
    {
        if (szIn != null)
        {
            // A trailing ";;;" is appended before App.mp.getReturnedRows turns the reply into rows
            // of fields.
            string[][] Rows = App.mp.getReturnedRows(szIn + ";;;");
            if ((Rows.Length > 0) && (szIn != ""))
            {
                // Columns 7 to 9 and 11 are skipped; column 10 is the PIN and columns 12 to 21
                // follow in ForceSettings' parameter order.
                ForceSettings(Rows[0][0], Rows[0][1], Rows[0][2], Rows[0][3], Rows[0][4], Rows[0][5], Rows[0][6], Rows[0][10],
                    Rows[0][12], Rows[0][13], Rows[0][14], Rows[0][15], Rows[0][16], Rows[0][17], Rows[0][18], Rows[0][19], Rows[0][20],Rows[0][21]);
                ShowToast("Customer settings imported successfully");
            }
            else
            {
                ShowToast("This customer ID is not recognised");
            }
        }
        Navigation.PopAsync();
        return (true);

    }
    /// <summary>
    /// Each setting is written both to the live App.mp field and to Preferences. Numeric ones go
    /// through App.mp.Int32Parse, while Preferences keep the raw text.
    /// </summary>
    public void ForceSettings(string szIP, string szProject, string szTimeout, string szMethod, string szName
        , string szColour, string szImage, string szPIN, string incolour, string outcolour, string frontimage, string fronttext
        , string ClientID, string EmployeeClockingMethod, string BreakButtons, string Visitor, string Sound, string DirectionCheck)
    {
        App.mp.m_szServer = szIP;
        App.mp.m_nProject = App.mp.Int32Parse(szProject);
        App.mp.m_nTimeOut = App.mp.Int32Parse(szTimeout);
        Preferences.Default.Set("IPAddress", App.mp.m_szServer);
        Preferences.Default.Set("Project", szProject);
        Preferences.Default.Set("TimeOut", szTimeout);
        // The clocking method is set from the EmployeeClockingMethod text, not from szMethod: "ID
        // Only" becomes 0, "Dropdown Only" 1 and "Dropdown With PIN" 2. Any other text leaves the
        // current method and its preference unchanged.
        if (EmployeeClockingMethod == "Dropdown With PIN")
        {
            App.mp.m_nMethod = 2;
            Preferences.Set("Method", "2");
        }
        if (EmployeeClockingMethod == "Dropdown Only")
        {
            App.mp.m_nMethod = 1;
            Preferences.Set("Method", "1");
        }
        if (EmployeeClockingMethod == "ID Only")
        {
            App.mp.m_nMethod = 0;
            Preferences.Set("Method", "0");
        }
        
        
        // An empty name or colour falls back to a fixed default, so branding always has a usable
        // value.
        if (szName == "")
        {
            szName = "Example Company";
        }
        App.mp.m_szName = szName;
        Preferences.Default.Set("Name", szName);
        if (szColour == "")
        {
            szColour = "#C8BFE7";
        }
        App.mp.m_szColour = szColour;
        Preferences.Default.Set("Colour", szColour);
        Preferences.Default.Set("Image", szImage);
        App.mp.m_szImage = szImage;
        // An empty PIN keeps the existing PIN rather than clearing it.
        if (szPIN.Length > 0)
        {
            App.mp.m_szPIN = szPIN;
            Preferences.Default.Set("PIN", szPIN);
        }
        Preferences.Default.Set("InColour", incolour);
        App.mp.m_szincolour = incolour;
        Preferences.Default.Set("OutColour", outcolour);
        App.mp.m_szoutcolour = outcolour;
        Preferences.Default.Set("FrontImage", frontimage);
        App.mp.m_szfrontimage = frontimage;
        Preferences.Default.Set("FrontText", fronttext);
        App.mp.m_szfronttext = fronttext;
        Preferences.Default.Set("Client", ClientID);
        App.mp.m_szClient = ClientID;
        Preferences.Default.Set("Break", BreakButtons);
        App.mp.m_nBreak = App.mp.Int32Parse(BreakButtons);
        Preferences.Default.Set("Visitor", Visitor);
        App.mp.m_szVisitor = Visitor;
        Preferences.Default.Set("Sound", Sound);
        App.mp.m_nSound = App.mp.Int32Parse(Sound);
        Preferences.Default.Set("DirectionCheck", DirectionCheck);
        App.mp.m_nDirectionCheck = App.mp.Int32Parse(DirectionCheck);
        // The other pages are refreshed at once so the new branding and options appear without a
        // restart. This relies on AboutPage.ap and App.ip already existing.
        AboutPage.ap.UpdatePickers(this);
        AboutPage.ap.BrandPage();

        this.BrandPage();
        App.ip.BrandPage();

        // The main page is assumed to be a TabbedPage. On iOS the tab bar stays white; on other
        // platforms it takes the brand colour.
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            ((TabbedPage)Application.Current.MainPage).BarBackgroundColor = Color.FromRgb(255,255,255);
        }
        else
        {
            ((TabbedPage)Application.Current.MainPage).BarBackgroundColor = Color.FromHex(App.mp.m_szColour);
        }
    }
    public async void CallServerFunctionRetry(string szCode, Page popupparent)
    {
        // wp.openCount is shared by overlapping calls. Only the first caller creates and shows a
        // popup, while later ones just add to the count.
        if (App.mp.wp.openCount == 0)
        {
            App.mp.wp = new WaitPopup();
            popupparent.ShowPopupAsync(App.mp.wp);
        }
        App.mp.wp.openCount++;
        WebResponse? response = null;
        Stream? dataStream = null;
        StreamReader? reader = null;

        try
        {
            // The ID is URL-escaped, and a null ID becomes empty.
            string szUrl = "http://registration.example/RegistrationService/Customer.asmx/GetTabletSetupEx?ID=" + Uri.EscapeDataString(szCode ?? "");
            // The URL is split at '?' so the query part can be sent as a form-encoded POST body
            // instead. For example, the query "ID=42" becomes the body "ID=42", posted to the path
            // before '?'.
            int nPos = szUrl.IndexOf('?');
            string szMethodname = szUrl;
            string szParams = "";
            if (nPos != -1)
            {
                szMethodname = szUrl.Substring(0, nPos);
                szParams = szUrl.Substring(nPos + 1, szUrl.Length - nPos - 1);
            }
            System.Net.WebRequest request = WebRequest.Create(szMethodname);
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "POST";
            byte[] ba = App.mp.StringToAscii(szParams);
            // A failure while opening or writing the request body is handled here, with its own
            // alert and popup close, before any response is read.
            try
            {
                using Stream os = await request.GetRequestStreamAsync();
                if (ba.Length > 0)
                {
                    os.Write(ba, 0, ba.Length);
                }
            }
            catch (WebException we)
            {
                HandleFail();
                try
                {
                App.mp.PopAllPopupAsync(App.mp.wp);
                }
                catch
                {
                }
                return;
            }

            response = await request.GetResponseAsync();
            dataStream = response.GetResponseStream();
            reader = new StreamReader(dataStream);
            string szRetStr = reader.ReadToEnd();
            string szReply = "";
            // The payload sits between the first two ";;;" markers. For "abc;;;payload;;;", nStart
            // is 3 and nEnd is 13, so Substring(6, 7) gives "payload".
            int nStart = szRetStr.IndexOf(";;;", 0);
            if (nStart != -1)
            {
                int nEnd = szRetStr.IndexOf(";;;", nStart + 3);
                if (nEnd != -1)
                {
                    szReply = szRetStr.Substring(nStart + 3, nEnd - nStart - 3);
                }
                else
                {
                    // With an opening marker but no closing one, szReply is still empty, so
                    // HandleReturn reports the ID as not recognised rather than treating it as a
                    // communications failure.
                    HandleReturn(szReply);
                    if (dataStream != null)
                    {
                        dataStream.Dispose();
                    }
                    if (reader != null)
                    {
                        reader.Dispose();
                    }
                    if (response != null)
                    {
                        response.Dispose();
                    }
                    try
                    {
                        App.mp.PopAllPopupAsync(App.mp.wp);
                    }
                    catch
                    {
                    }
                    return;
                }
            }
            else
            {
                if (dataStream != null)
                {
                    dataStream.Dispose();
                }
                if (reader != null)
                {
                    reader.Dispose();
                }
                if (response != null)
                {
                    response.Dispose();
                }
                HandleFail();
                try
                {
                    App.mp.PopAllPopupAsync(App.mp.wp);
                }
                catch
                {
                }
                return;
            }
            // Normal path: the payload is applied, the streams are released, and the popup is
            // closed.
            HandleReturn(szReply);

            if (dataStream != null)
            {
                dataStream.Dispose();
            }
            if (reader != null)
            {
                reader.Dispose();
            }
            if (response != null)
            {
                response.Dispose();
            }
            try
            {
                // Closing the popup is wrapped so that a problem there cannot escape the async
                // void method after the settings have been applied.
                App.mp.PopAllPopupAsync(App.mp.wp);
            }
            catch
            {
            }
            return;
        }
        catch (Exception e)
        {
            if (dataStream != null)
            {
                dataStream.Dispose();
            }
            if (reader != null)
            {
                reader.Dispose();
            }
            if (response != null)
            {
                response.Dispose();
            }
            HandleFail();
            try
            {
                App.mp.PopAllPopupAsync(App.mp.wp);
            }
            catch
            {
            }
            return;
        }
    }
}
