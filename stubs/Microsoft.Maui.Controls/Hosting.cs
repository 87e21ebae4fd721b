// Stand-in for Microsoft.Maui.Hosting and UseMauiApp (MAUI can't be had here): the builder keeps the
// application type, and the app's services hand out one application, created when first asked for.
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Hosting
{
	public class MauiAppBuilder
	{
		internal Func<IApplication> CreateApplication;
		public MauiApp Build() => new MauiApp(CreateApplication);
	}

	public class MauiApp
	{
		public IServiceProvider Services { get; }

		internal MauiApp(Func<IApplication> createApplication)
		{
			Services = new ApplicationServices(createApplication);
		}

		public static MauiAppBuilder CreateBuilder() => new MauiAppBuilder();

		class ApplicationServices : IServiceProvider
		{
			readonly Lazy<IApplication> application;
			public ApplicationServices(Func<IApplication> create) { application = new Lazy<IApplication>(create); }
			public object GetService(Type serviceType) => serviceType == typeof(IApplication) ? application.Value : null;
		}
	}
}

namespace Microsoft.Maui.Controls.Hosting
{
	public static class AppHostBuilderExtensions
	{
		public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : class, IApplication, new()
		{
			builder.CreateApplication = () => new TApp();
			return builder;
		}
	}
}
