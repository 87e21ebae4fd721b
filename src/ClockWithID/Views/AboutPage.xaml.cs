/*
 * Shows the branding held on App.mp (company name, button colour, a Base64 logo or a bundled
 * fallback image) and the ID text, and opens the PIN or import pages. The refresh button
 * re-queries the server: it first requests the service version, then builds an employee query
 * filtered by the selected work groups (filter 2) or areas (filter 1) and sends it encrypted. The
 * returned employee data fills App.ip and is also cached in Preferences.
 */
using System;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Maui.Animations;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls;
using CommunityToolkit.Maui.Core.Views;
using System.Linq;
using System.IO;
using System.Security.Principal;

namespace ClockWithID.Views
{
    public partial class AboutPage : ContentPage
    {
        /// <summary>
        /// Set in the constructor, so it refers to the most recently created instance.
        /// </summary>
        public static AboutPage ap;

        public AboutPage()
        {
            InitializeComponent();

            ap = this;

            // Must follow InitializeComponent, because BrandPage writes to the named controls it
            // creates.
            BrandPage();

            NavigationPage.SetHasNavigationBar(this, false);
            NavigationPage.SetHasBackButton(this, false);

            lblVer.Text = App.mp.m_szID;
        }
        public ImageSource LoadImage()
        {
            // The bytes are decoded once; every time the image source opens its stream, a new
            // MemoryStream is made over the same array.
            byte[] imageAsBytes = Convert.FromBase64String(App.mp.m_szImage);

            return ImageSource.FromStream(() => new MemoryStream(imageAsBytes));
        }
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            btnSetting.BackgroundColor= Color.FromHex(App.mp.m_szColour);
            btnImport.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnRefresh.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSetting.TextColor = Colors.Black;
            btnImport.TextColor = Colors.Black;
            btnRefresh.TextColor = Colors.Black;

            // An empty string selects the bundled PNG instead of decoding.
            if(App.mp.m_szImage!="")
            {
                img.Source = LoadImage();
            }
            else
            { 
                img.Source = ImageSource.FromFile("SytaVan_transp160x80.png");
            }
        }

        void Web_Tapped(System.Object sender, System.EventArgs e)
        {
        }
        void Settings_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new PIN());
        }

        void Import_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new import());

        }


        void BtnPrivacy_Clicked(System.Object sender, System.EventArgs e)
        {
        }
        /// <summary>
        /// Takes the text between the first two ";;;" markers, e.g. "x;;;1.2;;;y" gives nStart=1,
        /// nEnd=7, Substring(4, 3) = "1.2". It stores and persists the value only when both markers
        /// are found, and returns true either way.
        /// </summary>
        public bool HandleVer(string szIn)
        {
            int nStart;

            if (szIn != null)
            {
                nStart = szIn.IndexOf(";;;");
                if (nStart >= 0)
                {
                    int nEnd = szIn.IndexOf(";;;", nStart + 3);
                    if (nEnd >= 0)
                    {
                        szIn = szIn.Substring(nStart + 3, nEnd - nStart - 3);

                        App.mp.m_szServiceVer = szIn;
                        Preferences.Default.Set("Ver", App.mp.m_szServiceVer);
                    }
                }
            }
            return true;
        }
        public void UpdatePickers(Page pg)
        {
            string szIn = "", szSQL = "";

            // The version request goes out before the employee query, with HandleVer and
            // HandleFail as its callbacks.
            App.mp.CallServerFunctionRetry("GetVersion", false, HandleVer, HandleFail, true, pg);
            if (App.mp.m_nFilter == 2)
            {
                foreach (string str in App.mp.selectedWorkGroups)
                {
                    // Each name is wrapped in single quotes with inner quotes doubled, so ["A",
                    // "O'B"] builds "'A','O''B',".
                    szIn += "'" + str?.Replace("'", "''") + "',";
                }
            }
            else if (App.mp.m_nFilter == 1)
            {
                foreach (string str in App.mp.selectedAreas)
                {
                    szIn += "'" + str?.Replace("'", "''") + "',";
                }
            }
            // Unfiltered default, kept when no filter applies or nothing is selected.
            szSQL = "select DOC_ID, CARERSSurname, CARERSFirstName, CARERSPOVA, CARERSOnlineID from template_1006 where CARERSFormerResident=0 and DOC_ID>0 order by CARERSSurname, CARERSFirstName ";
            if (szIn.Length > 0)
            {
                // Drops the trailing comma, leaving "'A','O''B'" for the IN list.
                szIn = szIn.Substring(0, szIn.Length - 1);
                // Area filter (m_nFilter 1); for filter 2 it is replaced by the work-group query
                // below.
                szSQL = "select DOC_ID, CARERSSurname, CARERSFirstName, CARERSPOVA, CARERSOnlineID from template_1006 where CARERSFormerResident=0 and DOC_ID>0 and (Exists(select 1 from TEMPLATE_20119 where TEMPLATE_20119.CarerAreasRefId=TEMPLATE_1006.DOC_ID And TEMPLATE_20119.CarerAreasDescription in ("+szIn+"))) order by CARERSSurname, CARERSFirstName ";
                if (App.mp.m_nFilter == 2)
                {
                    szSQL = "select DOC_ID, CARERSSurname, CARERSFirstName, CARERSPOVA, CARERSOnlineID from template_1006 where CARERSFormerResident=0 and DOC_ID>0 and (Exists(select 1 from TEMPLATE_50000, TEMPLATE_30002 where TEMPLATE_50000.GroupMemberNameRef=TEMPLATE_1006.DOC_ID And TEMPLATE_50000.GroupMemberRefId=TEMPLATE_30002.DOC_ID and TEMPLATE_30002.GroupDescDescription in (" + szIn + "))) order by CARERSSurname, CARERSFirstName ";
                }
            }
            // The SQL is encrypted before being put in the query string, and HandleReturn1006
            // receives the result.
            App.mp.CallServerFunctionRetry("GetSQLData?TID=1006&szSQL=" + App.Encrypt(szSQL), false, HandleReturn1006, HandleFail, true,pg);

        }
        public bool HandleFail(FailData fd)
        {
            // The alert is not awaited, so the method returns true straight away.
            DisplayAlert("Communications Problem", "Customer server not found", "Close");
            return true;
        }
        public bool HandleReturn1006(string szIn)
        {
            if(szIn!= null)
            { 
              // Fills the employee data on App.ip first, then caches the raw response under
              // "Employees".
              App.ip.FillEmployees(szIn);

              App.mp.m_szEmployees = szIn;
              Preferences.Default.Set("Employees", App.mp.m_szEmployees);
            }
            return true;
        }
        private void btnRefresh_Clicked(object sender, EventArgs e)
        {
            UpdatePickers(this);
        }
    }
}
