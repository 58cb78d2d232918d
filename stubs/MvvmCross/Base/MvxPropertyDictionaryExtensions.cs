// Stand-in for MvvmCross: reading an object's public properties into a dictionary
// (MvvmCross.Base.MvxPropertyDictionaryExtensions).
using System.Reflection;

namespace MvvmCross.Base
{
    public static class MvxPropertyDictionaryExtensions
    {
        public static IDictionary<string, object> ToPropertyDictionary(this object input)
        {
            if (input == null)
                return new Dictionary<string, object>();
            if (input is IDictionary<string, object> dictionary)
                return dictionary;
            return input.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p.Name, p => p.GetValue(input));
        }
    }
}
