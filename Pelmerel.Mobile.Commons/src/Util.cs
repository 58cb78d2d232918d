using System;
using System.Threading.Tasks;
using Android.OS;
using Android.Runtime;
using MvvmCross;
using MvvmCross.Base;
using AndroidX.Core.Content;
using AndroidX.Core.App;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Util;

namespace Pelmerel.Mobile.Commons;
/// <summary>
/// All methods must work in a library
/// </summary>
[Register("pelmerel.mobile.commons.util"), Preserve(AllMembers = true)]
public static class Util
{
    /// <summary>
    /// Both permissions must be granted for HasPermissions to return true.
    /// </summary>
    private static readonly string[] PermissionsNeeded = {Manifest.Permission.ReadExternalStorage, Manifest.Permission.WriteExternalStorage };
    /// <summary>
    /// Throws InvalidOperationException when the application context has no package manager or
    /// package name.
    /// </summary>
    private static PackageInfo PackageInfo
    {
        get
        {
            var packageManager = Application.Context.ApplicationContext
                ?.PackageManager;
            if(packageManager == null)
            {
                throw new InvalidOperationException();
            }
            var packageName = Application.Context.ApplicationContext.PackageName;
            if (packageName == null)
            {
                throw new InvalidOperationException();
            }
            // From Android 13 (Tiramisu) flags are passed as PackageInfoFlags; older versions take
            // the int overload.
            return OperatingSystem.IsAndroidVersionAtLeast((int)BuildVersionCodes.Tiramisu)
                ? packageManager.GetPackageInfo(packageName, PackageManager.PackageInfoFlags.Of(0))
                : packageManager.GetPackageInfo(packageName, 0);
        }
    }

    /// <summary>
    /// LongVersionCode is only available from Android 9 (P); older versions use VersionCode.
    /// </summary>
    public static string BundleVersion =>
        OperatingSystem.IsAndroidVersionAtLeast((int) BuildVersionCodes.P)
            ? PackageInfo.LongVersionCode.ToString()
            : PackageInfo.VersionCode.ToString();

    public static string BundleShortVersion =>
		PackageInfo.VersionName;

    private static DisplayMetrics DisplayMetrics =>
		 // Get display metrics
		 Application.Context.ApplicationContext.Resources.DisplayMetrics;

    public static float GetPxFromDp(this float dp) =>
		// https://developer.android.com/reference/android/util/TypedValue.html#applyDimension(int, float, android.util.DisplayMetrics)
		TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, DisplayMetrics);

    /// <summary>
    /// DeriveDimension exists from Android 14 (UpsideDownCake). Earlier versions divide by density,
    /// e.g. 300 px at density 3 gives 100 dp.
    /// </summary>
    public static float GetDpFromPx(float px)
    {
        if (OperatingSystem.IsAndroidVersionAtLeast((int) BuildVersionCodes.UpsideDownCake))
        {
            // https://developer.android.com/reference/android/util/TypedValue.html#deriveDimension(int, float, android.util.DisplayMetrics)
            return TypedValue.DeriveDimension(ComplexUnitType.Dip, px, DisplayMetrics);
        }

        return px / DisplayMetrics.Density;
    }

    public static float GetPxFromSp(float sp) =>
		// https://developer.android.com/reference/android/util/TypedValue.html#applyDimension(int, float, android.util.DisplayMetrics)
		TypedValue.ApplyDimension(ComplexUnitType.Sp, sp, DisplayMetrics);

    public static float GetSpFromPx(float px)
    {
        if (OperatingSystem.IsAndroidVersionAtLeast((int) BuildVersionCodes.UpsideDownCake))
        {
            // https://developer.android.com/reference/android/util/TypedValue.html#deriveDimension(int, float, android.util.DisplayMetrics)
            return TypedValue.DeriveDimension(ComplexUnitType.Sp, px, DisplayMetrics);
        }

        // ScaledDensity includes the user's font scale, e.g. 300 px at 3.3 gives about 90.9 sp.
        return px / DisplayMetrics.ScaledDensity;
    }

    public static bool HasPermissions(Context context)
	{
		// A null context counts as having all permissions.
		if (context != null && PermissionsNeeded != null)
		{
			foreach (var permission in PermissionsNeeded)
			{
				if (ContextCompat.CheckSelfPermission(context, permission) != Permission.Granted)
				{
					return false;
				}
			}
		}

		return true;
	}

	public static void RequestPermissions(Activity activity)
	{
		// The grant result returns to the activity with this request code.
		const int RequestLocationId = 1;
		// Request permissions
		ActivityCompat.RequestPermissions(activity, PermissionsNeeded, RequestLocationId);
	}

	/// <summary>
	/// Not really needed on Droid, just using as reference for what we need on iOS
	/// </summary>
	private const Int64 longUpperHalf = 4294967296L;
	/// <summary>
	/// Worked example: a = 1, b = 5 gives 4294967296 + 5 = 4294967301.
	/// </summary>
	public static Int64 Concat(Int32 a, Int32 b) => longUpperHalf * a + b;

    /// <summary>
    /// Executes the specified action on the main thread and waits until this is done.
    /// </summary>
    /// <param name="action">The action to execute.</param>
    public static async Task ExecuteOnMainThreadAsync(Action action)
        => await Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(() => action());

    /// <summary>
    /// Executes the specified function on the main thread and waits until this is done.
    /// </summary>
    /// <param name="function">The function to execute.</param>
    public static async Task ExecuteOnMainThreadAsync(Func<Task> function)
        => await Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>().ExecuteOnMainThreadAsync(async () => await function());
}
