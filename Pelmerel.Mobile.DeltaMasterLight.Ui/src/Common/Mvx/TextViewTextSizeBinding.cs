using System.Reflection;
using Android.Widget;
using Android.Util;
using MvvmCross.Platforms.Android.Binding.Target;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Mvx;

/// <summary>
/// Binds TextView.<see cref="TextView.SetTextSize(ComplexUnitType,float)"/> to property of type float
/// which is considered to represent "scaled pixels" (SP by Android resource system definition).
/// SP are like DP (device independent pixel - Android's natural resolution), but also allow the OS to choose the user's preferred
/// font SIZE. (Android Settings menu allows user to set custom font size, defaults to Medium)
/// </summary>
public class TextViewTextSizeBinding(object target, PropertyInfo targetPropertyInfo)
    : MvxAndroidPropertyInfoTargetBinding<TextView>(target, targetPropertyInfo)
{
    /// <inheritdoc/>
    public override Type TargetValueType => typeof(float);

    /// <inheritdoc/>
    public override void SetValue(object value)
    {
        // Without a live view, the base binding handles the value.
        if (View is null)
        {
            base.SetValue(value);
            return;
        }
        if(value is float floatVal)
        {
            View.SetTextSize(ComplexUnitType.Sp, floatVal);
        }
        else if (value is int intVal)
        {
            View.SetTextSize(ComplexUnitType.Sp, intVal);
        }
        else if (value is double doubleVal)
        {
            View.SetTextSize(ComplexUnitType.Sp, (float)doubleVal);
        }
        else {
            // Values of any other type go to the base property binding.
            base.SetValue(value);
        }
    }
}
