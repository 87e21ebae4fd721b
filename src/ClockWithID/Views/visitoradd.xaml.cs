/*
 * Collects a visitor's surname, first name and organisation plus the employee being visited, and
 * sends them through App.mp.CallServerFunctionRetry with each value passed through App.Encrypt.
 * The picker holds a placeholder at index 0 followed by one entry per employee row, so picker
 * index minus one selects the row. The server function and whether organisation is sent depend on
 * the service version. A non-null reply is handed to the parent visitorpage before this page pops.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using System.Text.Json;

namespace ClockWithID.Views;

public partial class visitoradd : ContentPage
{
    /// <summary>
    /// Rows from App.mp.getReturnedRows; column 0 is sent as the employee id, columns 2 and 1 form
    /// the shown name.
    /// </summary>
    private string[][] szEmployeeDetails;
    private visitorpage m_parent;

    public visitoradd(visitorpage parent)
    {
        InitializeComponent();
        m_parent = parent;
        BrandPage();
        NavigationPage.SetHasNavigationBar(this, false);
        NavigationPage.SetHasBackButton(this, false);

        // Initialize the Picker
        cbVisiting.Items.Add("<Select an employee>");
        // The placeholder shifts every employee one picker slot up from its row index.
        cbVisiting.SelectedIndex = 0;

        // Populate the Picker
        szEmployeeDetails = App.mp.getReturnedRows(App.mp.m_szEmployees);
        foreach (string[] employee in szEmployeeDetails)
        {
            string szName = employee[2] + " " + employee[1];

            cbVisiting.Items.Add(szName);
        }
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
    /// Does nothing, with no message, while the placeholder is selected or the index falls past the
    /// rows.
    /// </summary>
    void Save_Tapped(System.Object sender, System.EventArgs e)
    {
        // Check if SelectedIndex is within bounds before accessing the array element
        if (szEmployeeDetails != null && cbVisiting.SelectedIndex > 0 &&
            cbVisiting.SelectedIndex - 1 < szEmployeeDetails.Length)
        {
            // Versions above 1034 call NewVisitorData3 and 1032 to 1034 call NewVisitorData2, both
            // with organisation; 1031 and below omit it, e.g. 1033 picks NewVisitorData2.
            if (App.mp.Int32Parse(App.mp.m_szServiceVer) > 1034)
            {
                App.mp.CallServerFunctionRetry("WindowsCENewVisitorData3?surname=" +
                    App.Encrypt(tbSurname.Text) +
                    "&firstname=" + App.Encrypt(tbFirstName.Text) +
                    "&organisation=" + App.Encrypt(tbOrganisation.Text) +
                    "&empid=" +
                    App.Encrypt(szEmployeeDetails[cbVisiting.SelectedIndex - 1][0]),
                    false, HandleReturn, HandleFail, true, this);
            }
            else if (App.mp.Int32Parse(App.mp.m_szServiceVer) > 1031)
            {
                App.mp.CallServerFunctionRetry("WindowsCENewVisitorData2?surname=" +
                    App.Encrypt(tbSurname.Text) +
                    "&firstname=" + App.Encrypt(tbFirstName.Text) +
                    "&organisation=" + App.Encrypt(tbOrganisation.Text) +
                    "&empid=" +
                    App.Encrypt(szEmployeeDetails[cbVisiting.SelectedIndex - 1][0]),
                    false, HandleReturn, HandleFail, true, this);
            }
            else
            {
                App.mp.CallServerFunctionRetry("WindowsCENewVisitorData?surname=" +
                    App.Encrypt(tbSurname.Text) +
                    "&firstname=" + App.Encrypt(tbFirstName.Text) +
                    "&empid=" +
                    App.Encrypt(szEmployeeDetails[cbVisiting.SelectedIndex - 1][0]),
                    false, HandleReturn, HandleFail, true, this);
            }
        }
    }
    void Cancel_Tapped(System.Object sender, System.EventArgs e)
    {
        Navigation.PopAsync();
    }

    // has to be public 
    public bool HandleReturn(string szIn)
    {
        // A null reply shows an alert and leaves the page open with its entries.
        if (szIn != null)
        {
            // Set as "Surname, First" before HandleReturnInfo runs, so the parent can read it
            // there.
            this.m_parent.addedVisitor = this.tbSurname.Text + ", " + this.tbFirstName.Text;

            this.m_parent.HandleReturnInfo(szIn);
            Navigation.PopAsync();
            return true;
        }

        else
        {
            // kick off exception NOTIFY customer 
            DisplayAlert("Communications Problem", "Customer server not found", "Close");
            return true;
        }
    }
    /// <summary>
    /// Shows the same alert as a null reply and keeps the page open.
    /// </summary>
    public bool HandleFail(FailData fd)
    {
        // kick off exception NOTIFY customer 
        DisplayAlert("Communications Problem", "Customer server not found", "Close");
        return true;
    }
}
