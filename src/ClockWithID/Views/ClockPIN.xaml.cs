/*
 * Prompts for an ID and, if it checks out, opens the clocking confirmation page. The constructor
 * stores the label text, expected PIN, direction and audio manager, and the branding comes from
 * App.mp. Tapping login checks the entry in one of two ways, chosen by App.mp.m_nMethod. Every
 * failed check shows an alert and pops this page.
 */
using Plugin.Maui.Audio;
using System;
using static System.Net.Mime.MediaTypeNames;

namespace ClockWithID.Views;

public partial class ClockPIN : ContentPage
{
	/// <summary>
	/// Not used on this page; it is only handed on to clockingconfirm.
	/// </summary>
	private readonly IAudioManager audioManager;
    public ClockPIN(string text, string PIN, string dirn, IAudioManager audioManager)
	{
		InitializeComponent();

		BrandPage();

		// Hides the bar and its back button, so btnBack is the only way to leave.
		NavigationPage.SetHasNavigationBar(this, false);
		NavigationPage.SetHasBackButton(this, false);

		lblPIN.Text = text;
        m_PIN = PIN;
        m_dirn = dirn;
        this.audioManager = audioManager;
        
    }
    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Focuses the entry so the user can type at once.
        tbPIN.Focus();
    }
    string m_PIN = "";
    string m_dirn = "";
    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;
        btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);

        btnLogin.TextColor = Colors.Black;
        btnBack.TextColor = Colors.Black;
    }
    private void Back_Tapped(object sender, EventArgs e)
    {
        Navigation.PopAsync();
    }
    private void Login_Tapped(object sender, EventArgs e)
    {
        LoginTapped();
    }
    private async Task LoginTapped()
    {
        string szText = "";
        // A null entry counts as empty and gets the "must exist" alert.
        if (tbPIN.Text == null)
            szText = "";
        else
            szText = tbPIN.Text;

        if (szText == "")
        {
            await DisplayAlert("ID Authority", "An ID must exist", "OK");
            await Navigation.PopAsync();
            return;
        }
        else
        {
            // Method 2 accepts only the exact PIN passed to the constructor, and that PIN is
            // forwarded.
            if (App.mp.m_nMethod == 2)
            {
                if (m_PIN == szText)
                {
                    await Navigation.PushAsync(new clockingconfirm(m_PIN, m_dirn, audioManager));
                }
                else
                {
                    await DisplayAlert("ID Authority", "ID incorrect", "OK");
                    await Navigation.PopAsync();
                }
            }
            else
            {
                bool found = false;
                if (App.ip.szEmployeeDetails != null)
                {
                    foreach (string[] s in App.ip.szEmployeeDetails)
                    {
                        // Element 4 of each employee row is compared. The first match wins, so
                        // typing "1234" against a row whose s[4] is "1234" pushes
                        // clockingconfirm("1234", ...).
                        if (szText == s[4])
                        {
                            await Navigation.PushAsync(new clockingconfirm(szText, m_dirn, audioManager));
                            found = true;
                            break;
                        }
                    }
                }

                // Also reached when szEmployeeDetails is null, so every ID is then rejected.
                if (!found)
                {
                    await DisplayAlert("ID Authority", "ID not recognised", "OK");
                    await Navigation.PopAsync();

                }
            }
        }
    }
}
