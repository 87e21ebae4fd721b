// Stand-in for the Microsoft.Maui.Essentials members Clock with ID calls (their net10.0 build only throws):
// Preferences persisted to a file under the user's local data folder, app package files from the output
// folder, the device's platform, and Geolocation as a device that answers at once with the position in
// CLOCK_LOCATION="lat,lon", or no fix when it is not set.
using System.Globalization;
using System.Text.Json;

namespace Microsoft.Maui.Storage
{
	public interface IPreferences
	{
		bool ContainsKey(string key, string sharedName = null);
		T Get<T>(string key, T defaultValue, string sharedName = null);
		void Set<T>(string key, T value, string sharedName = null);
	}

	public static class Preferences
	{
		public static IPreferences Default { get; } = new FilePreferences();

		public static void Set(string key, string value) => Default.Set(key, value);

		class FilePreferences : IPreferences
		{
			static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "ClockWithID", "preferences.json");

			static Dictionary<string, string> Load() => File.Exists(FilePath)
				? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath))
				: new Dictionary<string, string>();

			public bool ContainsKey(string key, string sharedName = null) => Load().ContainsKey(key);

			/// <summary>
			/// The sharedName argument is ignored, so every shared name reads and writes the one
			/// file, unlike MAUI, which keeps a separate store per shared name.
			/// </summary>
			public T Get<T>(string key, T defaultValue, string sharedName = null) =>
				Load().TryGetValue(key, out string value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;

			public void Set<T>(string key, T value, string sharedName = null)
			{
				lock (this)
				{
					Dictionary<string, string> values = Load();
					values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
					Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
					File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
				}
			}
		}
	}

	public static class FileSystem
	{
		public static Task<Stream> OpenAppPackageFileAsync(string filename) =>
			Task.FromResult<Stream>(File.OpenRead(Path.Combine(AppContext.BaseDirectory, filename)));
	}
}

namespace Microsoft.Maui.Devices
{
	public readonly record struct DevicePlatform(string Name)
	{
		public static DevicePlatform Android { get; } = new DevicePlatform("Android");
		public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
		public static DevicePlatform WinUI { get; } = new DevicePlatform("WinUI");
		public override string ToString() => Name;
	}

	public static class DeviceInfo
	{
		// The console host stands in for an Android tablet.
		public static DevicePlatform Platform => DevicePlatform.Android;
	}
}

namespace Microsoft.Maui.Devices.Sensors
{
	public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

	public class GeolocationRequest
	{
		public GeolocationAccuracy DesiredAccuracy { get; set; }
		public TimeSpan? Timeout { get; set; }
		public GeolocationRequest() { }
		public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
		{
			DesiredAccuracy = accuracy; Timeout = timeout;
		}
	}

	public class Location
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public DateTimeOffset Timestamp { get; set; }
	}

	public static class Geolocation
	{
		/// <summary>
		/// The request's accuracy and timeout are ignored here, and a coordinate that is not a
		/// number throws FormatException.
		/// </summary>
		public static Task<Location> GetLocationAsync(GeolocationRequest request)
		{
			string[] position = Environment.GetEnvironmentVariable("CLOCK_LOCATION")?.Split(',');
			if (position == null || position.Length != 2)
				return Task.FromResult<Location>(null);
			return Task.FromResult(new Location
			{
				Latitude = double.Parse(position[0], CultureInfo.InvariantCulture),
				Longitude = double.Parse(position[1], CultureInfo.InvariantCulture),
				Timestamp = DateTimeOffset.Now
			});
		}
	}
}
