// Stand-in for MvvmCross: a view showing a view model (MvvmCross.Views.IMvxView); the platform layer's
// activities and fragments implement it, and its presenter finds shown view models through it.
using MvvmCross.ViewModels;

namespace MvvmCross.Views
{
    public interface IMvxView
    {
        IMvxViewModel ViewModel { get; set; }
    }
}
