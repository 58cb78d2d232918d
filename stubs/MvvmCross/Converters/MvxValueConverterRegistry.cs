// Stand-in for MvvmCross: value converters by name (MvvmCross.Converters.IMvxValueConverterRegistry), as
// named in text bindings ("Converter=Visibility"): a converter class is registered under its name without
// the "ValueConverter"/"Converter" suffix.
using System.Reflection;

namespace MvvmCross.Converters
{
    public interface IMvxValueConverterRegistry
    {
        void AddOrOverwrite(string name, IMvxValueConverter converter);
        /// <summary>Registers every public non-abstract IMvxValueConverter with a parameterless constructor.</summary>
        void AddOrOverwriteFrom(Assembly assembly);
        IMvxValueConverter Find(string name);
    }

    public class MvxValueConverterRegistry : IMvxValueConverterRegistry
    {
        public static MvxValueConverterRegistry Default { get; } = new();

        internal static IMvxValueConverterRegistry Current
            => Mvx.IoCProvider != null && Mvx.IoCProvider.TryResolve<IMvxValueConverterRegistry>(out var registered) ? registered : Default;

        private readonly object _lock = new();
        private readonly Dictionary<string, IMvxValueConverter> _converters = new();

        public void AddOrOverwrite(string name, IMvxValueConverter converter)
        {
            lock (_lock)
                _converters[name] = converter;
        }

        public void AddOrOverwriteFrom(Assembly assembly)
        {
            foreach (var type in assembly.GetTypes().Where(t => t.IsClass && t.IsPublic && !t.IsAbstract && !t.ContainsGenericParameters
                         && typeof(IMvxValueConverter).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null))
            {
                var converter = (IMvxValueConverter)Activator.CreateInstance(type);
                AddOrOverwrite(type.Name, converter);
                foreach (var suffix in new[] { "ValueConverter", "Converter" })
                {
                    if (type.Name.EndsWith(suffix, StringComparison.Ordinal) && type.Name.Length > suffix.Length)
                    {
                        AddOrOverwrite(type.Name[..^suffix.Length], converter);
                        break;
                    }
                }
            }
        }

        public IMvxValueConverter Find(string name)
        {
            lock (_lock)
                return _converters.TryGetValue(name, out var converter)
                    ? converter
                    : throw new KeyNotFoundException($"No value converter named '{name}'");
        }
    }
}
