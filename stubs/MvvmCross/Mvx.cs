// Stand-in for MvvmCross: the static access point to the IoC container (MvvmCross.Mvx).
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        /// <summary>Set by MvxIoCProvider.Initialize (called by the setup); null before.</summary>
        public static IMvxIoCProvider IoCProvider { get; internal set; }
    }
}
