using System.Drawing;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui
{
    public static class Ui
    {
        /// <summary>
        /// Default insets of the title text from the display edges.
        /// </summary>
        public const int TitleInset = 8;

        /// <summary>
        /// Default indentation of child elements.
        /// </summary>
        public const int IndentationWidth = 2;

        /// <summary>
        /// Default minimum label height.
        /// </summary>
        public const int MinLabelHeight = 14;

        /// <summary>
        /// Default bottom spacing of the last element.
        /// </summary>
        public const int LastItemBottomSpacing = 2;

        /// <summary>
        /// Width of the deviation caption.
        /// </summary>
        public const int DeviationCaptionWidth = 155;

        /// <summary>
        /// Trailing offset of the value column from the cell edge.
        /// </summary>
        public const int ValueTrailingConstant = 110;

        /// <summary>
        /// Default table cell spacing.
        /// </summary>
        public const int Spacing = 8;

        /// <summary>
        /// Height of Lazy Load and Show All buttons in the Kpi Table.
        /// </summary>
        public const int ButtonHeight = 40;

        /// <summary>
        /// The height of 1sp text with default settings.
        /// </summary>
        public const int DefaultFontHeight = 13;

        /// <summary>
        /// Share of the table width used by the period column; at TabletTableWidth 393 that is 393
        /// * 0.24 = 94.32.
        /// </summary>
        public const double PeriodColumnWidthFactor = 0.24;
        /// <summary>
        /// Fixed table size used on tablets.
        /// </summary>
        public const double TabletTableWidth = 393;
        public const double TabletTableHeight = 852;

        public const int MinElementCellHeight = 21;

        /// <summary>
        /// Shared grey tones for lines and text; the arguments are red, green and blue, so alpha is
        /// fully opaque.
        /// </summary>
        public static readonly Color MidGreyColor = Color.FromArgb(190, 190, 190);
        public static readonly Color MidLightGreyColor = Color.FromArgb(171, 171, 171);
        public static readonly Color White = Color.FromArgb(255, 255, 255);
        public static readonly Color GreyColor = Color.FromArgb(215, 215, 215);
        public static readonly Color DefaultFontColor = Color.FromArgb(129, 129, 129);
    }
}
