using System.Globalization;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Localization
{
    /// <summary>
    /// Texts used when formatting the data of a dashboard (English). Culture is the data culture
    /// of the loaded model.
    /// </summary>
    public static class DataStrings
    {
        public static CultureInfo Culture { get; set; }

        public static string NumberFormatThousand => "K";
        public static string NumberFormatMillion => "M";
        public static string NumberFormatBillion => "B";
        public static string NumberFormatTrillion => "T";
        public static string PercentagePoint => "pp";
        public static string TimeSpanFormatDay => "d";
        public static string Unavailable => "n/a";
    }
}
