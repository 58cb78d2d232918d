using System.Globalization;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using MvvmCross.Converters;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Converters;

/// <summary>
/// The background image of the main view, from its encoded bytes. No image gives no drawable.
/// </summary>
[Register("pelmerel.mobile.deltamasterlight.ui.common.converters.rawimagedatatodrawableformainbackgroundconverter")]
public class RawImageDataToDrawableForMainBackgroundConverter : MvxValueConverter<byte[], Drawable?>
{
    protected override Drawable? Convert(byte[] value, Type targetType, object? parameter, CultureInfo? culture)
    {
        if (value == null || value.Length == 0)
        {
            return null;
        }

        return new BitmapDrawable(Application.Context.Resources, BitmapFactory.DecodeByteArray(value, 0, value.Length));
    }
}
