// Stand-in for Microsoft.Maui.Controls (MAUI can't be had here): the members Clock with ID calls.
// Properties hold their values and nothing is drawn; events fire from the stand-in's own calls
// (Button.SendClicked, Entry.SendCompleted, Picker.SelectedIndex, Switch.IsToggled).
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
	[AttributeUsage(AttributeTargets.Class, Inherited = true)]
	public sealed class ContentPropertyAttribute : Attribute
	{
		public string Name { get; }
		public ContentPropertyAttribute(string name) { Name = name; }
	}

	public class BindableObject
	{
		internal readonly Dictionary<string, object> AttachedValues = new Dictionary<string, object>();
	}

	public class Element : BindableObject
	{
		internal Dictionary<string, object> NameScope;

		public T FindByName<T>(string name)
		{
			return NameScope != null && NameScope.TryGetValue(name, out object value) ? (T)value : default;
		}
	}

	public class VisualElement : Element
	{
		public Color BackgroundColor { get; set; }
		public bool IsVisible { get; set; } = true;
		public bool IsEnabled { get; set; } = true;
		public bool IsFocused { get; private set; }
		public double HeightRequest { get; set; } = -1;
		public double WidthRequest { get; set; } = -1;
		public double MinimumHeightRequest { get; set; } = -1;
		public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

		public bool Focus()
		{
			// Focus always succeeds and only sets IsFocused, which nothing resets; in MAUI, focus
			// moves off the control that had it.
			IsFocused = true;
			return true;
		}

		public void BatchBegin() { }
		public void BatchCommit() { }
	}

	public class View : VisualElement, IView
	{
		public Thickness Margin { get; set; }
		public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
		public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
		/// <summary>
		/// This is empty because nothing is measured here; in MAUI it makes the layout measure the
		/// view again.
		/// </summary>
		public void InvalidateMeasure() { }
	}

	public struct LayoutOptions
	{
		public static readonly LayoutOptions Start = new LayoutOptions("Start");
		public static readonly LayoutOptions Center = new LayoutOptions("Center");
		public static readonly LayoutOptions End = new LayoutOptions("End");
		public static readonly LayoutOptions Fill = new LayoutOptions("Fill");
		public static readonly LayoutOptions StartAndExpand = new LayoutOptions("StartAndExpand");
		public static readonly LayoutOptions CenterAndExpand = new LayoutOptions("CenterAndExpand");
		public static readonly LayoutOptions EndAndExpand = new LayoutOptions("EndAndExpand");
		public static readonly LayoutOptions FillAndExpand = new LayoutOptions("FillAndExpand");
		public string Name { get; }
		LayoutOptions(string name) { Name = name; }
		public override string ToString() => Name;
	}

	public enum StackOrientation { Vertical, Horizontal }
	public enum ScrollOrientation { Vertical, Horizontal, Both, Neither }
	[Flags] public enum FontAttributes { None = 0, Bold = 1, Italic = 2 }

	[ContentProperty("Children")]
	public class Layout : View
	{
		public Thickness Padding { get; set; }
		public IList<IView> Children { get; } = new List<IView>();
	}

	public class StackLayout : Layout
	{
		public StackOrientation Orientation { get; set; }
		public double Spacing { get; set; }
	}

	public class RowDefinition
	{
		public GridLength Height { get; set; } = GridLength.Star;
	}

	public class ColumnDefinition
	{
		public GridLength Width { get; set; } = GridLength.Star;
	}

	public class RowDefinitionCollection : List<RowDefinition> { }
	public class ColumnDefinitionCollection : List<ColumnDefinition> { }

	public class Grid : Layout
	{
		public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
		public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
		public double RowSpacing { get; set; }
		public double ColumnSpacing { get; set; }

		/// <summary>
		/// The cell is only recorded under a string key and no layout reads it here, unlike MAUI,
		/// where it places the child in the grid.
		/// </summary>
		public static void SetRow(BindableObject bindable, int value) => bindable.AttachedValues["Grid.Row"] = value;
		public static void SetColumn(BindableObject bindable, int value) => bindable.AttachedValues["Grid.Column"] = value;
		public static void SetRowSpan(BindableObject bindable, int value) => bindable.AttachedValues["Grid.RowSpan"] = value;
		public static void SetColumnSpan(BindableObject bindable, int value) => bindable.AttachedValues["Grid.ColumnSpan"] = value;
	}

	[ContentProperty("Content")]
	public class ContentView : View
	{
		public View Content { get; set; }
		public Thickness Padding { get; set; }
	}

	public class Frame : ContentView
	{
		public Color BorderColor { get; set; }
	}

	[ContentProperty("Content")]
	public class ScrollView : View
	{
		public View Content { get; set; }
		public ScrollOrientation Orientation { get; set; }
	}

	public class Label : View
	{
		public string Text { get; set; }
		public Color TextColor { get; set; }
		public double FontSize { get; set; }
		public FontAttributes FontAttributes { get; set; }
		public TextAlignment HorizontalTextAlignment { get; set; }
		public TextAlignment VerticalTextAlignment { get; set; }
		public Thickness Padding { get; set; }
		public FormattedString FormattedText { get; set; }
	}

	[ContentProperty("Spans")]
	public class FormattedString
	{
		public IList<Span> Spans { get; } = new List<Span>();
	}

	public class Span : Element
	{
		public string Text { get; set; }
		public Color TextColor { get; set; }
		public double FontSize { get; set; }
		public FontAttributes FontAttributes { get; set; }
	}

	public class Button : View
	{
		public string Text { get; set; }
		public Color TextColor { get; set; }
		public Color BorderColor { get; set; }
		public double BorderWidth { get; set; }
		public event EventHandler Clicked;
		public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
	}

	public class Entry : View
	{
		public string Text { get; set; }
		public Color TextColor { get; set; }
		public string Placeholder { get; set; }
		public bool IsPassword { get; set; }
		public event EventHandler Completed;
		public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
	}

	public class Picker : View
	{
		int selectedIndex = -1;
		public IList<string> Items { get; } = new List<string>();
		public Color TextColor { get; set; }
		public event EventHandler SelectedIndexChanged;

		public int SelectedIndex
		{
			get => selectedIndex;
			set
			{
				// Any index is stored as given, with no clamping to the range -1 to Items.Count -
				// 1 as MAUI does; as in MAUI, only a change raises SelectedIndexChanged.
				if (selectedIndex == value)
					return;
				selectedIndex = value;
				SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}

	public class ToggledEventArgs : EventArgs
	{
		public bool Value { get; }
		public ToggledEventArgs(bool value) { Value = value; }
	}

	public class Switch : View
	{
		bool isToggled;
		public event EventHandler<ToggledEventArgs> Toggled;

		public bool IsToggled
		{
			get => isToggled;
			set
			{
				if (isToggled == value)
					return;
				isToggled = value;
				Toggled?.Invoke(this, new ToggledEventArgs(value));
			}
		}
	}

	public class ImageSource
	{
		public string File { get; private set; }
		public Func<Stream> Stream { get; private set; }
		public static ImageSource FromFile(string file) => new ImageSource { File = file };
		public static ImageSource FromStream(Func<Stream> stream) => new ImageSource { Stream = stream };
		/// <summary>
		/// A string always becomes a file source here, while MAUI turns an absolute URI that is not
		/// a file URI into a URI source.
		/// </summary>
		public static implicit operator ImageSource(string file) => FromFile(file);
	}

	public class Image : View
	{
		public ImageSource Source { get; set; }
	}

	[ContentProperty("Setters")]
	public class Style
	{
		public Type TargetType { get; set; }
		public IList<Setter> Setters { get; } = new List<Setter>();
	}

	public class Setter
	{
		public string Property { get; set; }
		public object Value { get; set; }
	}

	public class ResourceDictionary : Dictionary<string, object>
	{
		string source;
		public ICollection<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

		public string Source
		{
			get => source;
			set
			{
				source = value;
				// Source is a string here, not a Uri as in MAUI, and setting it fills this
				// dictionary at once from a registered XAML file.
				Xaml.XamlLoader.LoadSource(this, value);
			}
		}

		internal bool Find(string key, out object value)
		{
			if (TryGetValue(key, out value))
				return true;
			foreach (ResourceDictionary merged in MergedDictionaries.Reverse())
				if (merged.Find(key, out value))
					return true;
			return false;
		}
	}
}

namespace Microsoft.Maui.Controls.Xaml
{
	public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly | AttributeTargets.Module)]
	public sealed class XamlCompilationAttribute : Attribute
	{
		public XamlCompilationOptions XamlCompilationOptions { get; }
		public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
	}
}
