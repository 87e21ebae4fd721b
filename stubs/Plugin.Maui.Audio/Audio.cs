// Stand-in for Plugin.Maui.Audio (NuGet here doesn't serve it), a device: the player reads the sound
// and writes one line saying it played.
namespace Plugin.Maui.Audio
{
	public interface IAudioPlayer
	{
		void Play();
	}

	public interface IAudioManager
	{
		IAudioPlayer CreatePlayer(Stream audioStream);
	}

	public class AudioManager : IAudioManager
	{
		public static IAudioManager Current { get; } = new AudioManager();

		public IAudioPlayer CreatePlayer(Stream audioStream) => new AudioPlayer(audioStream);

		class AudioPlayer : IAudioPlayer
		{
			readonly Stream stream;
			public AudioPlayer(Stream stream) { this.stream = stream; }

			/// <summary>
			/// Plays nothing here, unlike the plugin, which outputs sound.
			/// </summary>
			public void Play()
			{
				using var sound = new MemoryStream();
				stream.CopyTo(sound);
				Console.WriteLine("Sound played: " + sound.Length + " bytes");
			}
		}
	}
}
