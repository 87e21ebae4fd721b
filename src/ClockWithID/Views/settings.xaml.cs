/*
 * Settings page that fills its entry boxes and pickers from App.mp fields and writes them back
 * when Back is tapped. Back copies the edited values into App.mp and into Preferences under fixed
 * keys, stored as strings. It then refreshes the pickers and branding on AboutPage.ap, this page
 * and App.ip. Cancel returns to the main page without storing anything. The Areas and Work Groups
 * buttons push their own pages.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Xaml;
using System;

namespace ClockWithID.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class settings : ContentPage
{
    /// <summary>
    /// Set by each constructor call, so it refers to the most recently built settings page.
    /// </summary>
    public static settings m_this;

    public settings()
    {
        InitializeComponent();

        m_this = this;

        BrandPage();

        tbIP.Text = App.mp.m_szServer;
        tbProduct.Text = App.mp.m_nProject.ToString();
        tbPIN.Text = App.mp.m_szPIN;
        tbUnit.Text = App.mp.m_szUnit;
        tbClient.Text = App.mp.m_szClient;

        cbMethod.Items.Add("ID Only");
        cbMethod.Items.Add("Dropdown Only");
        cbMethod.Items.Add("Dropdown With PIN");
        // Items are added before SelectedIndex is set, and the stored number picks by position: 0
        // is "ID Only" and 2 is "Dropdown With PIN". The Add order must therefore match the saved
        // values.
        cbMethod.SelectedIndex = App.mp.m_nMethod;

        cbBreak.Items.Add("No");
        cbBreak.Items.Add("Yes");
        cbBreak.SelectedIndex = App.mp.m_nBreak;

        cbFilter.Items.Add("No filter");
        cbFilter.Items.Add("Filter by area");
        cbFilter.Items.Add("Filter by work group");

        // Same positional rule: 1 selects "Filter by area".
        cbFilter.SelectedIndex = App.mp.m_nFilter;

        cbSound.Items.Add("No");
        cbSound.Items.Add("Yes");
        cbSound.SelectedIndex = App.mp.m_nSound;

        cbDirectionCheck.Items.Add("No");
        cbDirectionCheck.Items.Add("Yes");
        cbDirectionCheck.SelectedIndex = App.mp.m_nDirectionCheck;

        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

    }

    /// <summary>
    /// Uses the company name and the hex colour string from App.mp; Back calls this again so a
    /// changed colour shows on the four buttons.
    /// </summary>
    public void BrandPage()
    {
        lblCompany.Text = App.mp.m_szName;

        btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnAreas.BackgroundColor = Color.FromHex(App.mp.m_szColour);
        btnWorkGroups.BackgroundColor = Color.FromHex(App.mp.m_szColour);

        btnCancel.TextColor = Colors.Black;
        btnBack.TextColor = Colors.Black;
        btnAreas.TextColor = Colors.Black;
        btnWorkGroups.TextColor = Colors.Black;
    }

    void Back_Tapped(object sender, EventArgs e)
    {
        // Runs before the entry values are copied, so any App.mp fields it reads still hold their
        // earlier values.
        App.mp.CreateUniqueIdentifier();

        App.SetMainPage();

        App.mp.m_szServer = tbIP.Text;
        App.mp.m_nProject = App.mp.Int32Parse(tbProduct.Text);
        App.mp.m_szPIN = tbPIN.Text;
        App.mp.m_szUnit = tbUnit.Text;
        App.mp.m_szClient = tbClient.Text;

        Preferences.Default.Set("IPAddress", App.mp.m_szServer);
        // The raw text is saved, while m_nProject holds the parsed number.
        Preferences.Default.Set("Project", tbProduct.Text);
        Preferences.Default.Set("PIN", tbPIN.Text);
        Preferences.Default.Set("Unit", tbUnit.Text);
        Preferences.Default.Set("Client", tbClient.Text);

        App.mp.m_nMethod = cbMethod.SelectedIndex;
        // Picker indices are saved as text, so choosing "Yes" in cbSound later stores "1".
        Preferences.Default.Set("Method", cbMethod.SelectedIndex.ToString());

        App.mp.m_nBreak = cbBreak.SelectedIndex;
        Preferences.Default.Set("Break", cbBreak.SelectedIndex.ToString());

        App.mp.m_nFilter = cbFilter.SelectedIndex;
        Preferences.Default.Set("Filter", cbFilter.SelectedIndex.ToString());

        App.mp.m_nSound = cbSound.SelectedIndex;
        Preferences.Default.Set("Sound", cbSound.SelectedIndex.ToString());

        App.mp.m_nDirectionCheck = cbDirectionCheck.SelectedIndex;
        Preferences.Default.Set("DirectionCheck", cbDirectionCheck.SelectedIndex.ToString());

        // Runs after every value is stored, so the refreshed pages see the new settings.
        AboutPage.ap.UpdatePickers(this);
        AboutPage.ap.BrandPage();

        BrandPage();
        App.ip.BrandPage();
    }

    /// <summary>
    /// Edits on this page are not copied to App.mp or Preferences.
    /// </summary>
    void Cancel_Tapped(object sender, EventArgs e)
    {
        App.SetMainPage();
    }

    private void btnAreas_Clicked(object sender, EventArgs e)
    {
        // A new page is built on each tap, and the push is not awaited.
        Navigation.PushAsync(new areas());
    }

    private void btnWorkGroups_Clicked(object sender, EventArgs e)
    {
        Navigation.PushAsync(new workgroups());
    }

    private void cbFilter_SelectedIndexChanged(object sender, EventArgs e)
    {


    }
}
