/*
 * Shows a popup that, when the app holds base64 image text, decodes it into the popup's image.
 */
using CommunityToolkit.Maui.Views;

namespace ClockWithID.Views;

public partial class WaitPopup : Popup
{
	public int openCount = 0;

	public WaitPopup()
	{
		InitializeComponent();
		if (App.mp.m_szImage != "")
			img.Source = LoadImage();
	}
	
	//
	// Load base64 encoded image held by the app.
	//
	public ImageSource LoadImage()
	{
		byte[] imageBytes = System.Convert.FromBase64String(App.mp.m_szImage);
		return ImageSource.FromStream(() => new MemoryStream(imageBytes));
	}
}
