// Stand-in for MvvmCross: the navigation service (MvvmCross.Navigation.IMvxNavigationService): creates the
// view model through the IoC container, runs Prepare/Initialize and hands it to the registered presenter.
using MvvmCross.IoC;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    /// <summary>
    /// Unlike the MvvmCross interface, the Navigate overloads here take no presentation bundle or
    /// cancellation token, and the service raises no navigation events.
    /// </summary>
    public interface IMvxNavigationService
    {
        Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel;

        Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;

        /// <summary>Shows an existing view model, running Prepare and Initialize on it again.</summary>
        Task<bool> Navigate(IMvxViewModel viewModel);

        Task<bool> CanNavigate<TViewModel>() where TViewModel : IMvxViewModel;

        Task<bool> Close(IMvxViewModel viewModel);
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        private readonly IMvxIoCProvider _ioc;

        public MvxNavigationService(IMvxIoCProvider ioc)
        {
            _ioc = ioc;
        }

        private IMvxViewPresenter Presenter
            => _ioc.TryResolve<IMvxViewPresenter>(out var presenter)
                ? presenter
                : throw new InvalidOperationException("No IMvxViewPresenter is registered");

        public Task<bool> Navigate<TViewModel>() where TViewModel : IMvxViewModel
            => Navigate((IMvxViewModel)_ioc.IoCConstruct(typeof(TViewModel)));

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>
        {
            var viewModel = (TViewModel)_ioc.IoCConstruct(typeof(TViewModel));
            viewModel.Prepare();
            viewModel.Prepare(param);
            return Show(viewModel);
        }

        public Task<bool> Navigate(IMvxViewModel viewModel)
        {
            viewModel.Prepare();
            return Show(viewModel);
        }

        public Task<bool> CanNavigate<TViewModel>() where TViewModel : IMvxViewModel
            => Task.FromResult(_ioc.TryResolve<IMvxViewPresenter>(out var presenter) && presenter.CanShow(typeof(TViewModel)));

        public Task<bool> Close(IMvxViewModel viewModel) => Presenter.Close(viewModel);

        /// <summary>
        /// MvvmCross keeps the started Initialize task in the view model's InitializeTask, but this
        /// stub keeps no handle to it.
        /// </summary>
        private Task<bool> Show(IMvxViewModel viewModel)
        {
            // Like MvvmCross, Initialize is started here and not awaited.
            _ = RunInitialize(viewModel);
            return Presenter.Show(new MvxViewModelRequest(viewModel));
        }

        private static async Task RunInitialize(IMvxViewModel viewModel)
        {
            try
            {
                await viewModel.Initialize();
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError($"Initialize of {viewModel.GetType().Name} failed: {e}");
                throw;
            }
        }
    }
}
