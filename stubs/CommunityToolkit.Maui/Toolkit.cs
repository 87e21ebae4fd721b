// Stand-in for CommunityToolkit.Maui (NuGet here doesn't serve it): the members Clock with ID calls.
// A Popup is open from ShowPopupAsync until Close; a Toast writes its text to standard output.
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace CommunityToolkit.Maui
{
	public static class AppBuilderExtensions
	{
		public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;
	}
}

namespace CommunityToolkit.Maui.Views
{
	[ContentProperty("Content")]
	public class Popup : Element
	{
		static readonly List<Popup> open = new List<Popup>();
		TaskCompletionSource<object> closed;

		public View Content { get; set; }
		public bool CanBeDismissedByTappingOutsideOfPopup { get; set; } = true;

		// The popups open now, oldest first.
		public static IReadOnlyList<Popup> Open
		{
			get { lock (open) return open.ToList(); }
		}

		internal Task<object> Show()
		{
			closed = new TaskCompletionSource<object>();
			lock (open) open.Add(this);
			return closed.Task;
		}

		public void Close(object result = null)
		{
			lock (open) open.Remove(this);
			closed?.TrySetResult(result);
		}
	}

	public static class PopupExtensions
	{
		public static Task<object> ShowPopupAsync(this Page page, Popup popup) => popup.Show();
	}
}

namespace CommunityToolkit.Maui.Core
{
	public enum ToastDuration { Short, Long }

	public interface IToast
	{
		Task Show(CancellationToken token = default);
	}
}

namespace CommunityToolkit.Maui.Alerts
{
	public class Toast : IToast
	{
		string text;

		public static IToast Make(string message, ToastDuration duration = ToastDuration.Short, double textSize = 14) => new Toast { text = message };

		public Task Show(CancellationToken token = default)
		{
			Console.WriteLine("Toast: " + text);
			return Task.CompletedTask;
		}
	}
}

// The namespaces AboutPage imports; nothing of them is called.
namespace CommunityToolkit.Maui.Animations
{
	static class AnimationsNamespace
	{
	}
}

namespace CommunityToolkit.Maui.Core.Views
{
	static class CoreViewsNamespace
	{
	}
}
