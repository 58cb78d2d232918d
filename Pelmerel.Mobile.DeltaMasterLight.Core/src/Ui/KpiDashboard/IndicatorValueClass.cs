/*
 * Holds a signed indicator class from -3 to 3 and maps it to a color. Positive classes use blue,
 * negative classes use red and 0 uses gray. The magnitude decides how far a light gray is blended
 * toward that base color.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using Pelmerel.Mobile.Commons.Core;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard
{
	[DebuggerDisplay("{" + nameof(DebuggerDisplay) + ",nq}")]
	public struct IndicatorValueClass
	{
		private static readonly Color RedBase = Color.FromArgb(189, 0, 25);
		private static readonly Color Gray = Color.FromArgb(130, 130, 130);
		private static readonly Color BlueBase = Color.FromArgb(0, 45, 113);
		public static IndicatorValueClass Neutral { get; } = new IndicatorValueClass(0);

		public int ValueClass { get; }

		public IndicatorValueClass(int valueClass)
		{
			// Values outside -3 to 3 throw; default(IndicatorValueClass) has class 0, the same as
			// Neutral.
			if (valueClass is < -3 or > 3)
			{
				throw new ArgumentOutOfRangeException(nameof(valueClass));
			}

			ValueClass = valueClass;
		}

		/// <summary>
		/// Keeps the sign at full strength: -2 gives -3, 1 gives 3, and 0 stays 0.
		/// </summary>
		public IndicatorValueClass StrongestClass => new IndicatorValueClass(3 * Math.Sign(ValueClass));

		public Color Color
		{
			get
			{
				var baseColor = BaseColor;
				if (ValueClass == 0)
				{
					return baseColor;
				}

				// Magnitudes 1, 2 and 3 pass ratios 0.4, 0.7 and 1 to Interpolate from
				// (165,165,165) toward the base color; class 0 has already returned above.
				var ratio = Math.Abs(ValueClass) switch
				{
					3 => 1,
					2 => 0.7,
					1 => 0.4,
					_ => throw new InvalidOperationException()
				};

				return Color.FromArgb(165, 165, 165).Interpolate(baseColor, ratio);
			}
		}

		public Color BaseColor
		{
			get
			{
				return Math.Sign(ValueClass) switch
				{
					0 => Gray,
					1 => BlueBase,
					-1 => RedBase,
					_ => throw new InvalidOperationException()
				};
			}	
		}

		public static IndicatorValueClass? FromNullableInt(int? valueClass)
		{
			// Null stays null; any other value goes through the constructor's range check.
			return valueClass.HasValue ? new IndicatorValueClass(valueClass.Value) : null;
		}

		private string DebuggerDisplay
		{
			get { return ValueClass.ToString(); }
		}
	}
}
