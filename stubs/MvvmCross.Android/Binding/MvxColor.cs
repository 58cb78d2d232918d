// Stand-in for MvvmCross Plugin.Color's Android part (MvvmCross.Plugin.Color.Platforms.Android): converting a
// System.Drawing colour to Android's, and the BindBackgroundColor/BindTextColor names.
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Binding;

namespace MvvmCross.Plugin.Color.Platforms.Android
{
    public static class MvxColorExtensions
    {
        public static global::Android.Graphics.Color ToNativeColor(this System.Drawing.Color color)
            => new(color.ToArgb());
    }

    internal static class MvxColorConversion
    {
        public static global::Android.Graphics.Color ToAndroidColor(object value) => value switch
        {
            global::Android.Graphics.Color color => color,
            System.Drawing.Color color => color.ToNativeColor(),
            int argb => new global::Android.Graphics.Color(argb),
            _ => global::Android.Graphics.Color.Transparent
        };
    }
}

namespace MvvmCross.Plugin.Color.Platforms.Android.Binding
{
    public static class MvxColorBindingExtensions
    {
        public static string BindBackgroundColor(this View view) => MvxAndroidPropertyBinding.View_BackgroundColor;

        public static string BindTextColor(this TextView textView) => MvxAndroidPropertyBinding.TextView_TextColor;
    }
}
