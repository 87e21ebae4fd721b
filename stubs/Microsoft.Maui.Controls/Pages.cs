// Stand-in for the pages, navigation, Application and Window of Microsoft.Maui.Controls (MAUI can't be had here).
// NavigationPage keeps a stack; a push made on a page before it is placed in a NavigationPage waits and
// applies when it is. DisplayAlert writes its text to standard output and completes.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls
{
	public interface INavigation
	{
		IReadOnlyList<Page> NavigationStack { get; }
		Task PushAsync(Page page);
		Task<Page> PopAsync();
	}

	public class Page : VisualElement
	{
		INavigation navigation;
		internal NavigationPage Host;
		internal readonly List<Page> PendingPushes = new List<Page>();

		public string Title { get; set; }
		public Thickness Padding { get; set; }
		public ImageSource IconImageSource { get; set; }
		public INavigation Navigation => navigation ??= new PageNavigation(this);

		public Task DisplayAlert(string title, string message, string cancel)
		{
			Console.WriteLine("Alert: " + title + ": " + message + " [" + cancel + "]");
			return Task.CompletedTask;
		}

		protected internal virtual void OnAppearing() { }

		class PageNavigation : INavigation
		{
			readonly Page page;
			public PageNavigation(Page page) { this.page = page; }

			NavigationPage Host => page as NavigationPage ?? page.Host;
			public IReadOnlyList<Page> NavigationStack => Host?.Stack ?? (IReadOnlyList<Page>)new[] { page };

			public Task PushAsync(Page pushed)
			{
				if (Host != null)
					Host.Push(pushed);
				else
					page.PendingPushes.Add(pushed);
				return Task.CompletedTask;
			}

			public Task<Page> PopAsync() => Task.FromResult(Host?.Pop());
		}
	}

	[ContentProperty("Content")]
	public class ContentPage : Page
	{
		public View Content { get; set; }
	}

	public class NavigationPage : Page
	{
		internal readonly List<Page> Stack = new List<Page>();

		public Color BarBackgroundColor { get; set; }
		public Color BarTextColor { get; set; }
		public Page CurrentPage => Stack[Stack.Count - 1];

		public NavigationPage(Page root)
		{
			Push(root);
		}

		public static void SetHasNavigationBar(BindableObject page, bool value) => page.AttachedValues["NavigationPage.HasNavigationBar"] = value;
		public static void SetHasBackButton(BindableObject page, bool value) => page.AttachedValues["NavigationPage.HasBackButton"] = value;

		internal void Push(Page page)
		{
			// Neither a push nor a pop tells the covered or removed page that it is disappearing,
			// unlike MAUI, which calls OnDisappearing on it; only OnAppearing is raised.
			Stack.Add(page);
			page.Host = this;
			page.OnAppearing();
			foreach (Page pending in page.PendingPushes.ToList())
				Push(pending);
			page.PendingPushes.Clear();
		}

		internal Page Pop()
		{
			if (Stack.Count < 2)
				return null;
			Page page = CurrentPage;
			Stack.RemoveAt(Stack.Count - 1);
			CurrentPage.OnAppearing();
			return page;
		}
	}

	public class TabbedPage : Page
	{
		Page currentPage;
		public IList<Page> Children { get; } = new List<Page>();
		public Color BarBackgroundColor { get; set; }

		public Page CurrentPage
		{
			get => currentPage ?? Children.FirstOrDefault();
			set => currentPage = value;
		}
	}

	public class Window : Element
	{
		public Page Page { get; set; }
		public event EventHandler Activated;

		public Window(Page page)
		{
			Page = page;
		}

		public void SendActivated() => Activated?.Invoke(this, EventArgs.Empty);
	}

	public class Application : Element, IApplication
	{
		Page mainPage;
		Window window;

		public static Application Current { get; set; }
		public ResourceDictionary Resources { get; set; } = new ResourceDictionary();
		// The legacy Xamarin.Forms property store; no earlier install left values here.
		public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

		public Page MainPage
		{
			get => mainPage;
			set
			{
				mainPage = value;
				if (window != null)
					window.Page = value;
			}
		}

		public Application()
		{
			Current = this;
		}

		protected virtual Window CreateWindow(IActivationState activationState) => new Window(MainPage);
		protected virtual void OnStart() { }
		protected virtual void OnSleep() { }
		protected virtual void OnResume() { }

		Window IApplication.CreateWindow(IActivationState activationState)
		{
			window = CreateWindow(activationState);
			// OnStart runs as soon as the window is created, and this class never calls OnSleep or
			// OnResume, while MAUI calls them as the app goes to and returns from the background.
			OnStart();
			return window;
		}
	}
}
