/*
 * Gates the settings page behind a PIN: it brands the page from App.mp, then compares the typed
 * text with App.mp.m_szPIN before moving forward or back.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using System;
using System.Threading.Tasks;

namespace ClockWithID.Views;

public partial class PIN : ContentPage
{
	public PIN()
	{
		InitializeComponent();

		BrandPage();
		// Hides the navigation bar and back button, so btnBack is the only way back from this
		// page.
		NavigationPage.SetHasNavigationBar(this, false);
		NavigationPage.SetHasBackButton(this, false);
	}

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
	async Task LoginTapped() {

		string PIN = "";
		if (tbPIN.Text == null)
		{
			PIN = "";
		}
		else { PIN = tbPIN.Text; }

       
        if (App.mp.m_szPIN == PIN)
        {
            await Navigation.PushAsync(new settings());
        
		}
		else { 
		
			// A wrong PIN shows this alert and, once it is dismissed, pops this page off the
			// stack.
			await DisplayAlert("PIN Authority", "PIN incorrect","OK"); 
			await Navigation.PopAsync();
       
		
		}
    }
}
