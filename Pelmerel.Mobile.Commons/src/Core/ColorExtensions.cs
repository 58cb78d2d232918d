using System;
using System.Drawing;

namespace Pelmerel.Mobile.Commons.Core;

public static class ColorExtensions
{
	/// <summary>
	/// Blends each channel, alpha included: ratio 0 gives <paramref name="from"/>, 1 gives
	/// <paramref name="to"/>.
	/// </summary>
	public static Color Interpolate(this Color from, Color to, Double ratio)
	{
		Int32 Blend(Int32 a, Int32 b) => (Int32)Math.Round(a + (b - a) * ratio);

		return Color.FromArgb(Blend(from.A, to.A), Blend(from.R, to.R), Blend(from.G, to.G), Blend(from.B, to.B));
	}
}

public static class ColorPalette
{
	public static Color Orange { get; } = Color.Orange;
}
