// Stand-in for the Microsoft.Maui core types that Clock with ID uses (MAUI can't be had here).
namespace Microsoft.Maui
{
	/// <summary>
	/// Declares only InvalidateMeasure, where MAUI's IView has many more members.
	/// </summary>
	public interface IView
	{
		void InvalidateMeasure();
	}

	public interface IActivationState
	{
	}

	public interface IApplication
	{
		Microsoft.Maui.Controls.Window CreateWindow(IActivationState activationState);
	}

	public struct Thickness
	{
		public double Left, Top, Right, Bottom;
		public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
		public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
		public Thickness(double left, double top, double right, double bottom)
		{
			Left = left; Top = top; Right = right; Bottom = bottom;
		}
	}

	public enum GridUnitType { Absolute, Star, Auto }

	public struct GridLength
	{
		public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
		public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
		public double Value { get; }
		public GridUnitType GridUnitType { get; }
		/// <summary>
		/// Accepts any value, where MAUI's GridLength throws an ArgumentException on a negative or
		/// NaN one.
		/// </summary>
		public GridLength(double value, GridUnitType type = GridUnitType.Absolute)
		{
			Value = value; GridUnitType = type;
		}
	}

	public enum TextAlignment { Start, Center, End, Justify }
}

namespace Microsoft.Maui.Platform
{
	// The namespace visitoradd imports; nothing of it is called.
	static class PlatformNamespace
	{
	}
}
