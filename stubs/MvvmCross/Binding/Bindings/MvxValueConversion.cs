// Stand-in for MvvmCross Binding: making a bound value fit the property it is written to
// (what MvvmCross calls MakeSafeValue).
using System.Globalization;

namespace MvvmCross.Binding.Bindings
{
    public static class MvxValueConversion
    {
        public static object DefaultFor(Type type)
            => type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;

        public static object MakeSafeValue(Type targetType, object value)
        {
            if (value == null)
                return targetType == typeof(string) ? string.Empty : DefaultFor(targetType);
            if (targetType.IsInstanceOfType(value) || targetType == typeof(object))
                return value;
            var underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (underlying.IsInstanceOfType(value))
                return value;
            if (underlying == typeof(string))
                return System.Convert.ToString(value, CultureInfo.CurrentUICulture);
            if (underlying.IsEnum)
                return value is string text ? Enum.Parse(underlying, text, true) : Enum.ToObject(underlying, value);
            if (underlying == typeof(bool) && value is not IConvertible)
                return true;
            // A failed conversion throws here, while MvvmCross catches it and keeps the value
            // unconverted.
            if (value is IConvertible)
                return System.Convert.ChangeType(value, underlying, CultureInfo.CurrentUICulture);
            return value;
        }
    }
}
