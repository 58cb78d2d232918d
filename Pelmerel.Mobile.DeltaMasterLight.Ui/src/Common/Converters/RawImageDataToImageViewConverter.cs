using System.Globalization;
using Android.Graphics;
using Android.Runtime;
using MvvmCross.Converters;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;

/// <summary>
/// Encoded image bytes as a bitmap for an image view. No image gives null.
/// </summary>
[Register("pelmerel.mobile.deltamasterlight.ui.common.converters.rawimagedatatoimageviewconverter")]
public class RawImageDataToImageViewConverter : MvxValueConverter<byte[], Bitmap?>
{
    protected override Bitmap? Convert(byte[] value, Type targetType, object? parameter, CultureInfo? culture)
    {
        if (value == null || value.Length == 0)
        {
            return null;
        }

        return BitmapFactory.DecodeByteArray(value, 0, value.Length);
    }
}
