// Stand-in for MvvmCross Binding: how a target binding is found for (target object, target name)
// (MvvmCross.Binding.Bindings.Target.Construction): custom factories registered by the platform layer or
// the app's setup, else a plain property.
using System.Reflection;

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxTargetBindingFactoryRegistry
    {
        void RegisterCustomBindingFactory<TTarget>(string targetName, Func<TTarget, IMvxTargetBinding> factory) where TTarget : class;
        /// <summary>bindingType has a constructor (object target, PropertyInfo targetProperty).</summary>
        void RegisterPropertyInfoBindingFactory(Type bindingType, Type targetType, string targetName);
        bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding);
    }

    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        public static MvxTargetBindingFactoryRegistry Default { get; } = new();

        private readonly object _lock = new();
        private readonly List<(Type TargetType, string Name, Func<object, IMvxTargetBinding> Factory)> _factories = new();

        public void RegisterCustomBindingFactory<TTarget>(string targetName, Func<TTarget, IMvxTargetBinding> factory) where TTarget : class
            => Add(typeof(TTarget), targetName, target => factory((TTarget)target));

        public void RegisterPropertyInfoBindingFactory(Type bindingType, Type targetType, string targetName)
            => Add(targetType, targetName, target =>
            {
                var property = target.GetType().GetProperty(targetName, BindingFlags.Public | BindingFlags.Instance);
                return property == null ? null : (IMvxTargetBinding)Activator.CreateInstance(bindingType, target, property);
            });

        private void Add(Type targetType, string name, Func<object, IMvxTargetBinding> factory)
        {
            lock (_lock)
            {
                _factories.RemoveAll(f => f.TargetType == targetType && f.Name == name);
                _factories.Add((targetType, name, factory));
            }
        }

        public bool TryCreateBinding(object target, string targetName, out IMvxTargetBinding binding)
        {
            binding = null;
            if (target == null || string.IsNullOrEmpty(targetName))
                return false;

            List<(Type TargetType, string Name, Func<object, IMvxTargetBinding> Factory)> candidates;
            lock (_lock)
            {
                candidates = _factories
                    .Where(f => f.Name == targetName && f.TargetType.IsInstanceOfType(target))
                    .ToList();
            }
            // The most derived registered type wins.
            foreach (var candidate in candidates.OrderByDescending(c => Depth(c.TargetType)))
            {
                binding = candidate.Factory(target);
                if (binding != null)
                    return true;
            }

            // When no factory applies, this fallback always uses the plain property binding.
            // MvvmCross instead chooses MvxWithEventPropertyInfoTargetBinding when the target has
            // a matching Changed event.
            var property = target.GetType().GetProperty(targetName, BindingFlags.Public | BindingFlags.Instance);
            if (property != null)
                binding = new MvxPropertyInfoTargetBinding(target, property);
            return binding != null;
        }

        private static int Depth(Type type)
        {
            var depth = 0;
            for (var t = type; t != null; t = t.BaseType)
                depth++;
            return depth;
        }
    }

    /// <summary>The target name used when a binding names none (e.g. TextView → "Text").</summary>
    public interface IMvxBindingNameRegistry
    {
        void AddOrOverwrite(Type type, string name);
        bool TryGetDefaultBindingName(Type type, out string name);
    }

    public class MvxBindingNameRegistry : IMvxBindingNameRegistry
    {
        public static MvxBindingNameRegistry Default { get; } = new();

        private readonly object _lock = new();
        private readonly Dictionary<Type, string> _names = new();

        public void AddOrOverwrite(Type type, string name)
        {
            lock (_lock)
                _names[type] = name;
        }

        public bool TryGetDefaultBindingName(Type type, out string name)
        {
            lock (_lock)
            {
                for (var t = type; t != null; t = t.BaseType)
                {
                    if (_names.TryGetValue(t, out name))
                        return true;
                }
            }
            name = null;
            return false;
        }
    }
}
