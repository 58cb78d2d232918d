// Stand-in for MvvmCross: the presenter the navigation service hands view models to
// (MvvmCross.Presenters.IMvxViewPresenter); the platform layer implements it.
using MvvmCross.ViewModels;

namespace MvvmCross.Presenters
{
    public interface IMvxViewPresenter
    {
        /// <summary>True when a view is known for the view model type.</summary>
        bool CanShow(Type viewModelType);

        /// <summary>Shows a view for the prepared view model.</summary>
        Task<bool> Show(MvxViewModelRequest request);

        /// <summary>Closes the view showing the view model.</summary>
        Task<bool> Close(IMvxViewModel viewModel);
    }
}
