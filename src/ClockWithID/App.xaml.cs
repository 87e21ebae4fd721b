/*
 * Holds the app-wide settings and shared helpers. On construction it copies values from
 * Application.Properties into Preferences when Preferences has no IPAddress entry, loads each
 * setting into a public field, and builds the tabbed main page. CallServerFunctionRetry POSTs a
 * call to the configured server, takes the payload between ';;;' markers, can decrypt it, and
 * reports through caller-supplied success or failure callbacks while ref-counting a shared wait
 * popup. The fds queue is saved and loaded through Preferences and replayed one entry at a time by
 * SendFailData and HandleClock. getReturnedRows splits a ';;;'/':::' delimited payload into rows
 * and columns.
 */
using ClockWithID.Views;
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Net;
using System.Collections.Generic;
using CommunityToolkit.Maui.Views;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Graphics;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Windows.Input;
using Microsoft.Maui.Controls;
namespace ClockWithID;

public partial class App : Application
{
    /// <summary>
    /// Integer settings are loaded from Preferences through Int32Parse, so a stored value that is
    /// not a valid integer becomes 0 instead of throwing.
    /// </summary>
    public int m_nBreak;
    public int m_nFilter;
    /// <summary>
    /// Set to the running instance as the constructor's first step; the constructor and the static
    /// SetMainPage reach instance members through it.
    /// </summary>
    public static App mp;
    /// <summary>
    /// Dereferenced without a null check by HandleClock, HandleClockFail and the exception path of
    /// CallServerFunctionRetry, so it must be assigned before any server call completes.
    /// </summary>
    public static home ip;
    /// <summary>
    /// Pending server calls; index 0 is the head that SendFailData and HandleClock send next. Only
    /// each entry's function string survives SaveFailData and LoadFailData.
    /// </summary>
    public static List<FailData> fds;
    public int m_nMaximised;
    public int m_nDefaultWidth, m_nDefaultHeight;
    /// <summary>
    /// Shared wait popup whose openCount counts calls in flight; CallServerFunctionRetry swaps in a
    /// new instance whenever that count is 0.
    /// </summary>
    public WaitPopup wp;
    /// <summary>
    /// Page stored by SendFailData so HandleClock can keep showing the popup on it while the rest
    /// of the queue is sent.
    /// </summary>
    Page m_pg;
    public string m_szName = "Sample Company Ltd";
    /// <summary>
    /// Must be a hex colour string that Color.FromArgb accepts, because SetMainPage colours the tab
    /// bar with it on non-iOS platforms.
    /// </summary>
    public string m_szColour = "#C8BFE7";
    public string m_szImage = "";
    public string m_szServer = "";
    public string m_szLastUser = "";
    public string m_szID = "2.19";
    /// <summary>
    /// Appended as nProject to every request body that CallServerFunctionRetry builds.
    /// </summary>
    public int m_nProject = 1;
    public string m_szUnit = "0";
    public string m_szClient = "1";
    public int m_nMethod = 2;
    public int m_nTimeOut = 300;
    public string m_szPIN = "0000";
    public string m_szServiceVer = "";
    public string m_szincolour = "";
    public string m_szoutcolour = "";
    public string m_szfrontimage = "";
    public string m_szfronttext = "";
    public int m_nSound = 1;
    public int m_nDirectionCheck = 1;
    /// <summary>
    /// Filled by the constructor from the ';;;'-separated Areas and WorkGroups preferences.
    /// </summary>
    public List<string> selectedAreas = new List<string>();
    public List<string> selectedWorkGroups = new List<string>();
    public string m_szEmployees = "";
    /// <summary>
    /// Written by CreateUniqueIdentifier.
    /// </summary>
    public string m_szUnique = "";
    public string m_szVisitor = "0";
	public App()
    {
        // Must come first: the constructor calls Int32Parse through mp, and SetMainPage reads
        // mp.m_szColour.
        mp = this;
        fds = new List<FailData>();
        InitializeComponent();
        // The copy block runs only while Preferences lacks an IPAddress key, so it is skipped once
        // that key exists. Each copied value is cast to string.
        if (!Preferences.Default.ContainsKey("IPAddress"))
        {
            if(Application.Current.Properties.ContainsKey("Ver"))
                Preferences.Set("Ver", (string)Application.Current.Properties["Ver"]);
            if(Application.Current.Properties.ContainsKey("Areas"))
                Preferences.Set("Areas", (string)Application.Current.Properties["Areas"]);
            if(Application.Current.Properties.ContainsKey("WorkGroups"))
                Preferences.Set("WorkGroups", (string)Application.Current.Properties["WorkGroups"]);
            if(Application.Current.Properties.ContainsKey("IPAddress"))
                Preferences.Set("IPAddress", (string)Application.Current.Properties["IPAddress"]);
            if(Application.Current.Properties.ContainsKey("User"))
                Preferences.Set("User", (string)Application.Current.Properties["User"]);
            if(Application.Current.Properties.ContainsKey("Project"))
                Preferences.Set("Project", (string)Application.Current.Properties["Project"]);
            if(Application.Current.Properties.ContainsKey("PIN"))
                Preferences.Set("PIN", (string)Application.Current.Properties["PIN"]);
            if(Application.Current.Properties.ContainsKey("Unit"))
                Preferences.Set("Unit", (string)Application.Current.Properties["Unit"]);
            if(Application.Current.Properties.ContainsKey("Client"))
                Preferences.Set("Client", (string)Application.Current.Properties["Client"]);
            if(Application.Current.Properties.ContainsKey("Method"))
                Preferences.Set("Method", (string)Application.Current.Properties["Method"]);
            if(Application.Current.Properties.ContainsKey("Break"))
                Preferences.Set("Break", (string)Application.Current.Properties["Break"]);
            if(Application.Current.Properties.ContainsKey("Filter"))
                Preferences.Set("Filter", (string)Application.Current.Properties["Filter"]);
            if(Application.Current.Properties.ContainsKey("Name"))
                Preferences.Set("Name", (string)Application.Current.Properties["Name"]);
            if(Application.Current.Properties.ContainsKey("Colour"))
                Preferences.Set("Colour", (string)Application.Current.Properties["Colour"]);
            if(Application.Current.Properties.ContainsKey("InColour"))
                Preferences.Set("InColour", (string)Application.Current.Properties["InColour"]);
            if(Application.Current.Properties.ContainsKey("OutColour"))
                Preferences.Set("OutColour", (string)Application.Current.Properties["OutColour"]);
            if(Application.Current.Properties.ContainsKey("FrontText"))
                Preferences.Set("FrontText", (string)Application.Current.Properties["FrontText"]);
            if(Application.Current.Properties.ContainsKey("Sound"))
                Preferences.Set("Sound", (string)Application.Current.Properties["Sound"]);
            if(Application.Current.Properties.ContainsKey("DirectionCheck"))
                Preferences.Set("DirectionCheck", (string)Application.Current.Properties["DirectionCheck"]);
            if(Application.Current.Properties.ContainsKey("Visitor"))
                Preferences.Set("Visitor", (string)Application.Current.Properties["Visitor"]);
            if(Application.Current.Properties.ContainsKey("Image"))
                Preferences.Set("Image", (string)Application.Current.Properties["Image"]);
            if(Application.Current.Properties.ContainsKey("FrontImage"))
                Preferences.Set("FrontImage", (string)Application.Current.Properties["FrontImage"]);
            if(Application.Current.Properties.ContainsKey("Employees"))
                Preferences.Set("Employees", (string)Application.Current.Properties["Employees"]);
        }
        // A setting replaces its field default only when its key exists; integer settings go
        // through Int32Parse, so bad text gives 0 instead of the default.
        if (Preferences.Default.ContainsKey("Ver"))
            m_szServiceVer = Preferences.Default.Get<string>("Ver", "");
        if (Preferences.Default.ContainsKey("Areas"))
        {
            // Splits on ';;;' and keeps only segments that a terminator follows; empty segments
            // are skipped and text after the last ';;;' is dropped. For example 'North;;;;;;South'
            // gives North only, while 'North;;;;;;South;;;' gives North and South.
            string szInput = Preferences.Default.Get<string>("Areas", "");
            int nStart = 0;
            int nPos = 0;
            while ((nPos = szInput.IndexOf(";;;", nStart)) != -1)
            {
                if (szInput.Substring(nStart, nPos - nStart) != null && szInput.Substring(nStart, nPos - nStart) != "")
                    selectedAreas.Add(szInput.Substring(nStart, nPos - nStart));
                nStart = nPos + 3;
            }
        }
        if (Preferences.Default.ContainsKey("WorkGroups"))
        {
            // Parsed the same way as Areas above.
            string szInput = Preferences.Default.Get<string>("WorkGroups", "");
            int nStart = 0;
            int nPos = 0;
            while ((nPos = szInput.IndexOf(";;;", nStart)) != -1)
            {
                if (szInput.Substring(nStart, nPos - nStart) != null && szInput.Substring(nStart, nPos - nStart) != "")
                    selectedWorkGroups.Add(szInput.Substring(nStart, nPos - nStart));
                nStart = nPos + 3;
            }
        }
        if (Preferences.Default.ContainsKey("IPAddress"))
            m_szServer = Preferences.Default.Get<string>("IPAddress", "");
        if (Preferences.Default.ContainsKey("User"))
            m_szLastUser = Preferences.Default.Get<string>("User", "");
        if (Preferences.Default.ContainsKey("Project"))
            m_nProject = mp.Int32Parse(Preferences.Default.Get<string>("Project", ""));
        if (Preferences.Default.ContainsKey("PIN"))
            m_szPIN = Preferences.Default.Get<string>("PIN", "");
        if (Preferences.Default.ContainsKey("Unit"))
            m_szUnit = Preferences.Default.Get<string>("Unit", "");
        if (Preferences.Default.ContainsKey("Client"))
            m_szClient = Preferences.Default.Get<string>("Client", "");
        if (Preferences.Default.ContainsKey("Method"))
            m_nMethod = mp.Int32Parse(Preferences.Default.Get<string>("Method", ""));
        if (Preferences.Default.ContainsKey("Break"))
            m_nBreak = mp.Int32Parse(Preferences.Default.Get<string>("Break", ""));
        if (Preferences.Default.ContainsKey("Filter"))
            m_nFilter = mp.Int32Parse(Preferences.Default.Get<string>("Filter", ""));
        if (Preferences.Default.ContainsKey("Name"))
            m_szName = Preferences.Default.Get<string>("Name", "");
        if (Preferences.Default.ContainsKey("Colour"))
            m_szColour = Preferences.Default.Get<string>("Colour", "");
        if (Preferences.Default.ContainsKey("InColour"))
            m_szincolour = Preferences.Default.Get<string>("InColour", "");
        if (Preferences.Default.ContainsKey("OutColour"))
            m_szoutcolour = Preferences.Default.Get<string>("OutColour", "");
        if (Preferences.Default.ContainsKey("FrontText"))
            m_szfronttext = Preferences.Default.Get<string>("FrontText", "");
        if (Preferences.Default.ContainsKey("Sound"))
            m_nSound = mp.Int32Parse(Preferences.Default.Get<string>("Sound", ""));
        if (Preferences.Default.ContainsKey("DirectionCheck"))
            m_nDirectionCheck = mp.Int32Parse(Preferences.Default.Get<string>("DirectionCheck", ""));
        if (Preferences.Default.ContainsKey("Visitor"))
            m_szVisitor = Preferences.Default.Get<string>("Visitor", "");
        if (Preferences.Default.ContainsKey("Image"))
            m_szImage = Preferences.Default.Get<string>("Image", "");
        if (Preferences.Default.ContainsKey("FrontImage"))
            m_szfrontimage = Preferences.Default.Get<string>("FrontImage", "");
        if (Preferences.Default.ContainsKey("Employees"))
            m_szEmployees = Preferences.Default.Get<string>("Employees", "");

        // Runs after every preference has loaded, because the tab bar colour comes from
        // m_szColour.
        SetMainPage();
		// CallServerFunctionRetry reads wp.openCount, so this instance must exist before any
		// server call.
		wp = new WaitPopup();
	}

	protected override void OnStart()
    {
    }

    protected override void OnSleep()
    {
    }

    protected override void OnResume()
    {
    }
    /// <summary>
    /// Builds two tabs, each wrapped in its own NavigationPage with a new home or AboutPage, and
    /// installs them as MainPage. The branches differ only in tab bar colour: white on iOS,
    /// m_szColour elsewhere.
    /// </summary>
    public static void SetMainPage()
    {
		if (DeviceInfo.Platform == DevicePlatform.iOS)
		{
			var app = Application.Current;

			var tabs = new TabbedPage();
			tabs.Children.Add(new NavigationPage(new home()) { Title = "Home", IconImageSource = "tab_feed.png" });
			tabs.Children.Add(new NavigationPage(new AboutPage()) { Title = "About", IconImageSource = "tab_about.png" });

			tabs.BarBackgroundColor = Colors.White;

			app.MainPage = tabs;
		}
		else
		{
			var app = Application.Current;

			var tabs = new TabbedPage();
			tabs.Children.Add(new NavigationPage(new home()) { Title = "Home", IconImageSource = "tab_feed.png" });
			tabs.Children.Add(new NavigationPage(new AboutPage()) { Title = "About", IconImageSource = "tab_about.png" });

			tabs.BarBackgroundColor = Color.FromArgb(mp.m_szColour);

			app.MainPage = tabs;
		}
    }
    /// <summary>
    /// Turns an uppercase hex string into bytes, two characters per byte, then AES-decrypts them in
    /// ECB mode with zero padding and the same key as Encrypt, returning UTF-8 text. For example
    /// 'C8' gives 12*16+8 = 200. Lowercase letters are not read as hex digits, and an odd final
    /// character is ignored.
    /// </summary>
    public string Decrypt(string szInput)
    {
        string szKey = "12345678123456781234567812345678";
        byte[] bytearray = new byte[szInput.Length / 2];
        for (int i = 0; i < szInput.Length / 2; i++)
        {
            UInt32 val = szInput[i * 2];
            UInt32 val2 = szInput[i * 2 + 1];
            UInt32 i1 = 0;
            if (val >= 'A' && val <= 'F')
                i1 = ((val - 'A') + 10) * 16;
            else if (val >= '0' && val <= '9')
                i1 = (val - '0') * 16;
            else
                i1 = 0;
            if (val2 >= 'A' && val2 <= 'F')
                i1 += (val2 - 'A') + 10;
            else if (val2 >= '0' && val2 <= '9')
                i1 += (val2 - '0');
            else
                i1 = 0;
            bytearray[i] = (byte)i1;
        }
        byte[] decrypted;
        using (Aes aesAlg = Aes.Create())
        {
            // ECB uses no IV, so the zero IV passed below has no effect. PaddingMode.Zeros does
            // not strip padding on decrypt, so the zero bytes Encrypt appends remain and the
            // string can end with NUL characters.
            aesAlg.Mode = CipherMode.ECB;
            aesAlg.Padding = PaddingMode.Zeros;
            // The 32-character key yields 32 UTF-8 bytes, so AES runs with a 256-bit key.
            aesAlg.Key = Encoding.UTF8.GetBytes(szKey);
            byte[] iv = new byte[16];
            ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, iv);
            using (MemoryStream memoryStream = new MemoryStream(bytearray))
            {
                using (CryptoStream csDecrypt = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                {
                    // Plaintext can be no longer than the ciphertext, so a buffer of that size is
                    // enough; Take trims it to the bytes actually read.
                    decrypted = new byte[bytearray.Length];
                    var bytesRead = csDecrypt.Read(decrypted, 0, decrypted.Length);
                    decrypted = decrypted.Take(bytesRead).ToArray();
                }
            }
        }
        return Encoding.UTF8.GetString(decrypted);
    }
    /// <summary>
    /// Static counterpart of Decrypt: copies each character's low byte into a zero-filled buffer,
    /// AES-encrypts it in ECB mode with the same key and zero padding, and returns uppercase hex,
    /// the form Decrypt parses. Any exception is caught and yields an empty string.
    /// </summary>
    public static string Encrypt(string Data)
    {
        string HexString = "";
        try
        {
            // Rounds down to a multiple of 32, then adds 32, so at least one zero byte always
            // follows the text: length 0 gives 32, 31 gives 32, 32 gives 64, 40 gives 64.
            int DataLength = ((Data.Length / 32) * 32) + 32;

            byte[] InputBuffer;

            InputBuffer = new Byte[DataLength];

            for (int Counter = 0; Counter < Data.Length; Counter++)
            {
                UInt32 v = Data[Counter];
                InputBuffer[Counter] = (byte)v;
            }
            for (int Counter = Data.Length; Counter < DataLength; Counter++)
                InputBuffer[Counter] = 0;

            string szKey = "12345678123456781234567812345678";

            byte[] encrypted;
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Mode = CipherMode.ECB;
                aesAlg.Padding = PaddingMode.Zeros;
                aesAlg.Key = Encoding.UTF8.GetBytes(szKey);
                // The buffer is already a multiple of the 16-byte block size, so zero padding adds
                // nothing and the ciphertext is exactly DataLength bytes; 'ABC' yields 32 bytes
                // and 64 hex characters. ECB ignores the IV.
                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);
                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        csEncrypt.Write(InputBuffer, 0, InputBuffer.Length);
                    }
                    encrypted = msEncrypt.ToArray();
                }
            }

            char[] chaHex = new char[encrypted.Length * 2];
            for (int i = 0; i < encrypted.Length; i++)
            {
                int j = encrypted[i];
                // X2 always gives two uppercase hex digits, e.g. 200 becomes 'C8'.
                chaHex[i * 2] = j.ToString("X2")[0];
                chaHex[i * 2 + 1] = j.ToString("X2")[1];
            }
            HexString = new string(chaHex);
        }
        catch (System.Exception)
        {
        }
        return HexString;
    }
    /// <summary>
    /// Builds the POST body bytes: one byte per character, with anything above 0x7F replaced by
    /// '?'.
    /// </summary>
    public byte[] StringToAscii(string s)
    {
        byte[] retval = new byte[s.Length];
        for (int ix = 0; ix < s.Length; ++ix)
        {
            char ch = s[ix];
            if (ch <= 0x7f) retval[ix] = (byte)ch;
            else retval[ix] = (byte)'?';
        }
        return retval;
    }
    /// <summary>
    /// Uses the current local time in 100-nanosecond ticks as a decimal string; two calls within
    /// the same tick give the same value.
    /// </summary>
    public void CreateUniqueIdentifier()
    {
        DateTime thisMoment = DateTime.Now;
        m_szUnique = thisMoment.Ticks.ToString();
    }
    /// <summary>
    /// Any parse failure, including null, empty or out-of-range text, returns 0.
    /// </summary>
    public int Int32Parse(string szIn)
    {
        try
        {
            return int.Parse(szIn);
        }
        catch
        {
            return 0;
        }
    }
    /// <summary>
    /// Success callback for replaying the queue: the call just sent is fds[0], so it is removed and
    /// the shorter queue saved before the next head is sent with this method and HandleClockFail as
    /// callbacks. Sends chain one at a time until the queue empties; szIn is not inspected.
    /// Requires fds to be non-empty on entry.
    /// </summary>
    public bool HandleClock(string szIn)
    {
        fds.RemoveAt(0);
        SaveFailData();
        if(fds.Count > 0)
        {
            FailData thisData = fds[0];
            // Reuses the page stored by SendFailData as the popup parent.
            CallServerFunctionRetry(thisData.function, false, HandleClock, HandleClockFail, false, m_pg);
        }
        ip.DisplaySave();
        return true;
    }
    /// <summary>
    /// Failure callback: leaves the failed entry at the head of fds, so a later SendFailData
    /// retries it, and sends nothing further.
    /// </summary>
    public bool HandleClockFail(FailData fd)
    {
        ip.DisplaySave();
        return true;
    }
    /// <summary>
    /// Starts replaying from fds[0] and returns at once, because CallServerFunctionRetry is async
    /// void; does nothing when the queue is empty.
    /// </summary>
    public bool SendFailData(Page pg)
    {
        m_pg = pg;
        if (fds.Count > 0)
        {
            FailData thisData = fds[0];
            CallServerFunctionRetry(thisData.function, false, HandleClock, HandleClockFail, false, pg);
        }
        return true;
    }
    /// <summary>
    /// Stores each queued function followed by '+++'; error text is not saved. Entries 'A' and 'B'
    /// become 'A+++B+++'.
    /// </summary>
    public void SaveFailData()
    {
        string szData = "";
        foreach(var thisdata in fds)
        {
            szData += thisdata.function + "+++";
        }
        Preferences.Default.Set("FailData", szData);
    }
    /// <summary>
    /// Rebuilds fds from the FailData preference, replacing what the list held. Only
    /// '+++'-terminated segments are restored, and unlike the Areas parsing an empty segment still
    /// becomes an entry with an empty function.
    /// </summary>
    public void LoadFailData()
    {
        if (Preferences.Default.ContainsKey("FailData"))
        {
            string szInput = Preferences.Default.Get<string>("FailData", "");
            int nStart = 0;
            int nPos = 0;
            fds.Clear();
            while ((nPos = szInput.IndexOf("+++", nStart)) != -1)
            {
                string szData = szInput.Substring(nStart, nPos - nStart);
                FailData thisData = new FailData();
                thisData.function = szData;
                fds.Add(thisData);
                nStart = nPos + 3;
            }
        }

    }
    /// <summary>
    /// Parses ';;;'-terminated rows whose fields are separated by ':::'. A first pass counts rows
    /// and takes the column count from the first row's separators plus one; a second pass fills
    /// each row array of that width. For 'a:::b;;;c:::d;;;' the first row has one separator, so
    /// there are 2 columns and the result is [[a,b],[c,d]]. Text after the last ';;;' is ignored, a
    /// row with fewer fields leaves the rest null, and input with no ';;;' gives an empty array.
    /// </summary>
    public string[][] getReturnedRows(string szResponse)
    {
        int nPos = 0;
        int nStart = 0;
        int nCount = 0;
        int nColumns = 1;
        while ((nPos = szResponse.IndexOf(";;;", nStart)) != -1)
        {
            string szRow = szResponse.Substring(nStart, nPos - nStart);
            if (nCount == 0)
            {
                int nStart2 = 0;
                int nPos2 = 0;
                while ((nPos2 = szRow.IndexOf(":::", nStart2)) != -1)
                {
                    nStart2 = nPos2 + 3;
                    nColumns++;
                }
            }
            nStart = nPos + 3;
            nCount++;
        }
        string[][] retArray = new string[nCount][];
        nPos = 0;
        nStart = 0;
        nCount = 0;
        while ((nPos = szResponse.IndexOf(";;;", nStart)) != -1)
        {
            string szRow = szResponse.Substring(nStart, nPos - nStart);
            int nPos2 = 0;
            int nStart2 = 0;
            int nColCount = 0;
            string[] row = new string[nColumns];
            while ((nPos2 = szRow.IndexOf(":::", nStart2)) != -1)
            {
                string szData = szRow.Substring(nStart2, nPos2 - nStart2);
                row[nColCount] = szData;
                nStart2 = nPos2 + 3;
                nColCount++;
            }
            // The field after the last ':::', or the whole row when it has none, is stored if the
            // row still has room.
            string szLast = szRow.Substring(nStart2, szRow.Length - nStart2);
            if (nColCount < row.Length)
                row[nColCount] = szLast;
            if(nCount < retArray.Length)
                retArray[nCount] = row;
            nStart = nPos + 3;
            nCount++;
        }
        return retArray;
    }
    /// <summary>
    /// Attaches the Activated handler to each window the app creates.
    /// </summary>
    protected override Window CreateWindow(IActivationState activationState)
    {
        Window window = base.CreateWindow(activationState);
        window.Activated += Window_Activated;
        return window;
    }
    async void Window_Activated(object sender, EventArgs e)
    {
    }
    /// <summary>
    /// Decrements the popup's open count and closes it only when the count reaches 0, so
    /// overlapping calls share one popup; a count already at 0 is left unchanged.
    /// </summary>
    public async void PopAllPopupAsync(WaitPopup wp)
    {
        if(wp.openCount > 0)
        {
            wp.openCount--;
            if(wp.openCount == 0)
            {
                wp.Close();
            }
        }
    }
    /// <summary>
    /// Sends szFunction to the server as a form POST and reports the outcome through a callback.
    /// The wait popup opens on popupparent only when no call is counted, and every exit path
    /// decrements the count through PopAllPopupAsync. HandleOutput gets the payload, decrypted if
    /// asked; HandleFail gets a FailData with the function and an error message. As async void, it
    /// returns to the caller at the first await, so results arrive only through the callbacks.
    /// </summary>
    public async void CallServerFunctionRetry(string szFunction, bool bSend, Func<string, bool> HandleOutput, Func<FailData, bool> HandleFail, bool bDecrypt, Page popupparent)
    {
        // openCount lives on the popup instance, so a new WaitPopup is created each time the count
        // has fallen back to 0.
        if (wp.openCount == 0)
        {
            wp = new WaitPopup();
            popupparent.ShowPopupAsync(wp);
        }
        wp.openCount++;
        WebResponse response = null;
        Stream dataStream = null;
        StreamReader reader = null;
        try
        {
            // A query string in szFunction is moved into the POST body, and 'IncludeProject' is
            // appended to the method name. With project 1, 'Clock?id=5' posts 'id=5&nProject=1' to
            // .../Service1.asmx/ClockIncludeProject, and 'Ping' posts 'nProject=1' to
            // .../PingIncludeProject.
            string szCommand = "http://" + m_szServer + "/GPSService/Service1.asmx/" + szFunction;
            int nPos = szCommand.IndexOf('?');
            string szCommand2 = szCommand;
            string szData = "";
            if (nPos != -1)
            {
                szCommand2 = szCommand.Substring(0, nPos) + "IncludeProject";
                szData = szCommand.Substring(nPos + 1, szCommand.Length - nPos - 1) +
                    "&nProject=" + m_nProject.ToString();
            }
            else
            {
                szCommand2 = szCommand + "IncludeProject";
                szData = "nProject=" + m_nProject.ToString();
            }
            WebRequest request = WebRequest.Create(szCommand2);

            // Set the Method property of the request to POST.    
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "POST";
            byte[] bytes = StringToAscii(szData);

            Stream os = null;
            try
            { // send the Post
                // Only a WebException while opening or writing the request stream is handled here
                // without an alert; the request stream is disposed before the response is read.
                os = await request.GetRequestStreamAsync();
                if (bytes.Length != 0)
                    os.Write(bytes, 0, bytes.Length); //Push it out there
            }
            catch (WebException ex)
            {
                FailData fd = new FailData();
                fd.function = szFunction;
                fd.error = ex.Message;
                HandleFail(fd);
                try
                {
                    PopAllPopupAsync(wp);
                }
                catch
                {
                }
                return;
            }
            finally
            {
                if (os != null)
                    os.Dispose();
            }
            response = await request.GetResponseAsync();
            dataStream = response.GetResponseStream();
            reader = new StreamReader(dataStream);
            string szRetStr = reader.ReadToEnd();
            string szReturn = "";
            // The payload is the text between the first and second ';;;' markers, and everything
            // outside them is discarded: '<x>;;;1:::OK;;;</x>' yields '1:::OK'. If either marker
            // is missing, HandleFail is called with 'No return data'.
            int nSync = szRetStr.IndexOf(";;;");
            if (nSync != -1)
            {
                int nSyncSecond = szRetStr.IndexOf(";;;", nSync + 3);
                if (nSyncSecond != -1)
                    szReturn = szRetStr.Substring(nSync + 3, nSyncSecond - nSync - 3);
                else
                {
                    if (dataStream != null)
                        dataStream.Dispose();
                    if (reader != null)
                        reader.Dispose();
                    if (response != null)
                        response.Dispose();
                    FailData fd = new FailData();
                    fd.function = szFunction;
                    fd.error = "No return data";
                    HandleFail(fd);
                    try
                    {
                        PopAllPopupAsync(wp);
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
                    dataStream.Dispose();
                if (reader != null)
                    reader.Dispose();
                if (response != null)
                    response.Dispose();
                FailData fd = new FailData();
                fd.function = szFunction;
                fd.error = "No return data";
                HandleFail(fd);
                try
                {
                    PopAllPopupAsync(wp);
                }
                catch
                {
                }
                return;
            }
            string szOutput = szReturn;
            // Decryption applies only to the extracted payload, and the result goes to
            // HandleOutput with no further trimming.
            if (bDecrypt == true)
                szOutput = Decrypt(szReturn);
            // HandleOutput runs before the streams are disposed and the popup count drops; an
            // exception it throws lands in the catch below.
            HandleOutput(szOutput);
            if (dataStream != null)
                dataStream.Dispose();
            if (reader != null)
                reader.Dispose();
            if (response != null)
                response.Dispose();
            try
            {
                PopAllPopupAsync(wp);
            }
            catch
            {
            }
            return;
        }
        catch (Exception ex)
        {
            // Any other exception, including one from reading the response or from HandleOutput,
            // first shows an alert on ip, then releases the streams, reports through HandleFail
            // and decrements the popup count.
            await ip.DisplayAlert("Communications Problem", ex.Message, "Close");
            if (dataStream != null)
                dataStream.Dispose();
            if (reader != null)
                reader.Dispose();
            if (response != null)
                response.Dispose();
            FailData fd = new FailData();
            fd.function = szFunction;
            fd.error = ex.Message;
            HandleFail(fd);
            try
            {
                PopAllPopupAsync(wp);
            }
            catch
            {
            }
            return;
        }
    }
}
