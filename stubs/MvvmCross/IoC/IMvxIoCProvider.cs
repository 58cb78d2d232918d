// Stand-in for MvvmCross: the IoC container interface (MvvmCross.IoC.IMvxIoCProvider).
namespace MvvmCross.IoC
{
    /// <summary>
    /// Unlike the MvvmCross interface, this stub has no Type-taking Resolve or CanResolve, no
    /// CallbackWhenRegistered and no CreateChildContainer.
    /// </summary>
    public interface IMvxIoCProvider
    {
        bool CanResolve<T>() where T : class;
        T Resolve<T>() where T : class;
        bool TryResolve<T>(out T resolved) where T : class;
        T GetSingleton<T>() where T : class;
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);

        void RegisterType<TFrom, TTo>() where TFrom : class where TTo : class, TFrom;
        /// <summary>Also takes open generic types, e.g. (typeof(ILogger&lt;&gt;), typeof(Logger&lt;&gt;)).</summary>
        void RegisterType(Type tFrom, Type tTo);
        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
        /// <summary>The constructor runs once, on the first resolve.</summary>
        void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;
        void RegisterSingleton(Type tInterface, Func<object> theConstructor);
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
    }

    public class MvxIoCResolveException : Exception
    {
        public MvxIoCResolveException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
