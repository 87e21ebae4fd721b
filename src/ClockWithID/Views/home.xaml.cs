/*
 * Drives the kiosk's home screen for clocking in and out. The constructor registers the page in
 * two static fields, styles it from App.mp settings and fills the employee picker, then opens the
 * import page when the server setting is empty. Each clock button passes a direction string to
 * Clock. Clock checks the unit ID and App.mp.m_nMethod, looks up the chosen employee's row and
 * pushes either ClockPIN or clockingconfirm. DisplaySave shows a status message that includes
 * App.fds.Count when it is non-zero.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Plugin.Maui.Audio;
namespace ClockWithID.Views;

public partial class home : ContentPage
{
    /// <summary>
    /// Holds the most recently constructed page, set in the constructor alongside App.ip.
    /// </summary>
    public static home ip;
    /// <summary>
    /// Employee rows from App.mp.getReturnedRows. Index 1 and index 2 build the picker text, and
    /// index 4 is the ID used by Clock.
    /// </summary>
    public string[][] szEmployeeDetails;

    public home()
    {

        InitializeComponent();
        ip = this;
        App.ip = this;
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);
        // Branding runs before FillEmployees, and both run before any import page is pushed, so
        // the page is styled underneath it.
        BrandPage();
        FillEmployees(App.mp.m_szEmployees);
        if (App.mp.m_szServer == "")
        {
            // The task is not awaited, so the constructor finishes while navigation is still in
            // progress.
            Navigation.PushAsync(new import());
        }
    }    
        public ImageSource LoadImage()
    {
        // Any value of three characters or fewer, including an empty string, counts as no image.
        if (App.mp.m_szfrontimage.Length > 3)
        {
            byte[] imageData = Convert.FromBase64String(App.mp.m_szfrontimage);

            // The bytes are decoded once, and the factory wraps them in a new MemoryStream on
            // every call, so the image can be read again.
            return ImageSource.FromStream(() => new MemoryStream(imageData));
        }
        return null;
    }
    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        lblCompany.HorizontalOptions = LayoutOptions.End;

        // A colour string longer than three characters gives the clock-in button that background
        // with white text. Otherwise it falls back to m_szColour with black text, and the break
        // and visitor buttons take the same text colour.
        if (App.mp.m_szincolour.Length > 3)
        {
            btnClockIn.BackgroundColor = Color.FromHex(App.mp.m_szincolour);
            btnClockIn.TextColor = Colors.White;
            btnBreakIn.TextColor = Colors.White;
            btnVisitorIn.TextColor = Colors.White;
        }
        else
        {
            btnClockIn.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnClockIn.TextColor = Colors.Black;
            btnBreakIn.TextColor = Colors.Black;
            btnVisitorIn.TextColor = Colors.Black;

        }

        if (App.mp.m_szoutcolour.Length > 3)
        {
            btnClockOut.BackgroundColor = Color.FromHex(App.mp.m_szoutcolour);
            btnClockOut.TextColor = Colors.White;
            btnBreakOut.TextColor = Colors.White;
            btnVisitorOut.TextColor = Colors.White;
        }
        else
        {
            btnClockOut.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnClockOut.TextColor = Colors.Black;
            btnBreakOut.TextColor = Colors.Black;
            btnVisitorOut.TextColor = Colors.Black;
        }

        btnVisitorIn.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnVisitorOut.BackgroundColor= Color.FromHex(App.mp.m_szColour);

        // Only the exact value "0" hides the visitor buttons. Any other value, including an empty
        // string, shows them.
        if (App.mp.m_szVisitor == "0")
        {
            btnVisitorIn.IsVisible = false;
            btnVisitorOut.IsVisible= false;
        }
        else
        {
            btnVisitorIn.IsVisible = true;
            btnVisitorOut.IsVisible = true;
        }

        // LoadImage is called a second time to set the source, so the base64 text is decoded
        // twice.
        if (LoadImage() != null)
        {
            img.Source =LoadImage();
            img.IsVisible = true;
        }
        else
        {
            img.IsVisible = false;
        }
        if (App.mp.m_szfronttext.Length > 3)
        {
            lblText.Text = App.mp.m_szfronttext;
            lblText.IsVisible = true;
        }
        else
        {
            lblText.IsVisible = false;
        }
        
    }
    public void Cancelled()
    {

    }
    public void FillEmployees(string szIn)
    {
        cbEmployees.Items.Clear();
        // Index 0 is a placeholder, so employee rows appear from index 1 onward. Clock treats
        // index 0 as no selection.
        cbEmployees.Items.Add("<Select Employee>");
        cbEmployees.SelectedIndex = 0;
        szEmployeeDetails = App.mp.getReturnedRows(szIn);

        foreach (string[] item in szEmployeeDetails)
        {
            // Display text is index 2, then a space, then index 1. For example, a row with "Smith"
            // at 1 and "Jane" at 2 shows "Jane Smith".
            string szdisplay = item[2] + " " + item[1];
            cbEmployees.Items.Add(szdisplay);
        }
        
        // With breaks off, the break buttons are hidden, both clock buttons span two columns, and
        // clock-out moves to column 1.
        if(App.mp.m_nBreak == 0)
        {
            btnBreakIn.IsVisible = false;
            btnBreakOut.IsVisible = false;
            Grid.SetColumnSpan(btnClockIn, 2);
            Grid.SetColumnSpan(btnClockOut, 2);
            Grid.SetColumn(btnClockOut, 1);
        }
        else
        {
            btnBreakIn.IsVisible = true;
            btnBreakOut.IsVisible = true;
            Grid.SetColumnSpan(btnClockIn, 1);
            Grid.SetColumnSpan(btnClockOut, 1);
            Grid.SetColumn(btnClockOut, 2);
        }

        // Method 0 hides the picker because the ID is then typed on ClockPIN.
        if (App.mp.m_nMethod == 0)
        {
            cbEmployees.IsVisible = false;
        }
        else
        {
            cbEmployees.IsVisible = true;
        }


    }
    /// <summary>
    /// Direction strings are "In", "Out", "Arrived" and "Departed". This is async void, so the tap
    /// handlers fire it without waiting.
    /// </summary>
    public async void Clock(string dirn)
    {
        if (App.mp.m_szUnit == "")
        {
            await DisplayAlert("Clock In / Out", "Please fill in the Unit ID before using this feature. If you cannot change the ID contact your supervisor", "Close");
            return;
        }

        if (App.mp.m_nMethod == 0)
        {
            _ = Navigation.PushAsync(new ClockPIN("Enter Employee ID", "", dirn, AudioManager.Current));

        }
        else
        {
            if (cbEmployees.SelectedIndex == 0)
            {
                await DisplayAlert("Clock In / Out", "Please select an employee name from the list", "Close");
                return;
            }
            if (App.mp.m_nMethod == 1)
            {
                if (szEmployeeDetails != null)
                {
                    foreach (string[] item in szEmployeeDetails)
                    {
                        // The match is made on display text, so when two employees share a name
                        // the first matching row is used.
                        if (cbEmployees.Items[cbEmployees.SelectedIndex] == item[2] + " " + item[1])
                        {
                            // Method 1 sends the row's ID straight to clockingconfirm and needs
                            // only a non-empty value.
                            if (item[4] == "")
                            {
                                await DisplayAlert("Clock In / Out", "An ID must exist for this user", "Close");
                                return;
                            }
                            await Navigation.PushAsync(new clockingconfirm(item[4], dirn, AudioManager.Current));
                            break;
                        }
                    }
                }
            }
            else if (szEmployeeDetails != null)
            {
                foreach (string[] item in szEmployeeDetails)
                {
                    if (cbEmployees.Items[cbEmployees.SelectedIndex] == item[2] + " " + item[1])
                    {

                        // Other non-zero methods need an ID that App.mp.Int32Parse turns into a
                        // non-zero number. That ID is then pre-filled on ClockPIN.
                        if (App.mp.Int32Parse(item[4]) == 0)
                        {
                            await DisplayAlert("Clock In / Out", "An ID must exist for this user", "Close");
                            return;
                        }

                        await Navigation.PushAsync(new ClockPIN("Enter Employee ID", item[4], dirn, AudioManager.Current));
                        break;
                    }
                }
            }
        }
    }
    private void ClockIn_Tapped(object sender, EventArgs e)
    {
        Clock("In");
    }

    private void ClockOut_Tapped(object sender, EventArgs e)
    {
        Clock("Out");
    }

    private void btnBreakIn_Clicked(object sender, EventArgs e)
    {
        Clock("Arrived");
    }

    private void btnBreakOut_Clicked(object sender, EventArgs e)
    {
        Clock("Departed");
    }
    public void DisplaySave()
    {
        // For example, a count of 3 shows "Clocking Saved (3)", while 0 shows the message with no
        // count.
        if (App.fds.Count == 0)
        {
            lblMessage.Text = "Clocking Saved";
        }
        else
        {
            lblMessage.Text = "Clocking Saved (" + App.fds.Count.ToString() + ")";
        }
    }

    private void btnVisitorIn_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new visitorpage("In"));
    }

    private void btnVisitorOut_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new visitorpage("Out"));
    }
}
