// Stand-in for MvvmCross: the IoC container (MvvmCross.IoC.MvxIoCProvider) with constructor injection,
// singletons, lazy singletons and open generic registrations.
using System.Reflection;

namespace MvvmCross.IoC
{
    public class MvxIoCProvider : IMvxIoCProvider
    {
        private readonly object _lock = new();
        private readonly Dictionary<Type, Func<object>> _resolvers = new();
        private readonly Dictionary<Type, Type> _openGenerics = new();

        [ThreadStatic]
        private static HashSet<Type> _constructing;

        /// <summary>Creates a new container and makes it Mvx.IoCProvider.</summary>
        public static IMvxIoCProvider Initialize()
        {
            // Each call makes a new, empty container and replaces Mvx.IoCProvider, while
            // MvvmCross's Initialize returns the container that is already there.
            var provider = new MvxIoCProvider();
            Mvx.IoCProvider = provider;
            return provider;
        }

        public bool CanResolve<T>() where T : class => CanResolve(typeof(T));

        private bool CanResolve(Type type) => FindResolver(type) != null;

        public T Resolve<T>() where T : class => (T)Resolve(typeof(T));

        private object Resolve(Type type)
        {
            var resolver = FindResolver(type)
                ?? throw new MvxIoCResolveException($"Failed to resolve type {type.FullName}");
            return resolver();
        }

        public bool TryResolve<T>(out T resolved) where T : class
        {
            var resolver = FindResolver(typeof(T));
            resolved = (T)resolver?.Invoke();
            return resolver != null;
        }

        /// <summary>
        /// This stub resolves any registration here, singleton or not, while MvvmCross's
        /// GetSingleton fails for a type that was not registered as a singleton.
        /// </summary>
        public T GetSingleton<T>() where T : class => Resolve<T>();

        public T IoCConstruct<T>() where T : class => (T)IoCConstruct(typeof(T));

        public object IoCConstruct(Type type)
        {
            _constructing ??= new HashSet<Type>();
            if (!_constructing.Add(type))
                throw new MvxIoCResolveException($"Circular dependency while constructing {type.FullName}");
            try
            {
                var constructors = type.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                    .OrderByDescending(c => c.GetParameters().Length)
                    .ToList();
                if (constructors.Count == 0)
                    throw new MvxIoCResolveException($"No public constructor on {type.FullName}");

                foreach (var constructor in constructors)
                {
                    var parameters = constructor.GetParameters();
                    if (parameters.All(p => CanResolve(p.ParameterType) || p.HasDefaultValue))
                    {
                        var arguments = parameters
                            .Select(p => CanResolve(p.ParameterType) ? Resolve(p.ParameterType) : p.DefaultValue)
                            .ToArray();
                        try
                        {
                            return constructor.Invoke(arguments);
                        }
                        catch (TargetInvocationException e) when (e.InnerException != null)
                        {
                            throw new MvxIoCResolveException($"Failed to construct {type.FullName}: {e.InnerException.Message}", e.InnerException);
                        }
                    }
                }

                var missing = constructors[0].GetParameters()
                    .First(p => !CanResolve(p.ParameterType) && !p.HasDefaultValue);
                throw new MvxIoCResolveException(
                    $"Failed to construct {type.FullName}: parameter {missing.Name} of type {missing.ParameterType.FullName} cannot be resolved");
            }
            finally
            {
                _constructing.Remove(type);
            }
        }

        public void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom
            => RegisterType(typeof(TFrom), typeof(TTo));

        public void RegisterType(Type tFrom, Type tTo)
        {
            if (tFrom.IsGenericTypeDefinition)
            {
                lock (_lock)
                    _openGenerics[tFrom] = tTo;
                return;
            }
            SetResolver(tFrom, () => IoCConstruct(tTo));
        }

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
            => SetResolver(typeof(TInterface), () => theObject);

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class
            => RegisterSingleton(typeof(TInterface), () => theConstructor());

        public void RegisterSingleton(Type tInterface, Func<object> theConstructor)
        {
            var lazy = new Lazy<object>(theConstructor, LazyThreadSafetyMode.ExecutionAndPublication);
            SetResolver(tInterface, () => lazy.Value);
        }

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
            => RegisterSingleton(typeof(TInterface), () => IoCConstruct(typeof(TType)));

        private void SetResolver(Type type, Func<object> resolver)
        {
            lock (_lock)
                _resolvers[type] = resolver;
        }

        private Func<object> FindResolver(Type type)
        {
            lock (_lock)
            {
                if (_resolvers.TryGetValue(type, out var resolver))
                    return resolver;
                if (type.IsGenericType && _openGenerics.TryGetValue(type.GetGenericTypeDefinition(), out var openImplementation))
                {
                    var closed = openImplementation.MakeGenericType(type.GetGenericArguments());
                    return () => IoCConstruct(closed);
                }
                return null;
            }
        }
    }
}
