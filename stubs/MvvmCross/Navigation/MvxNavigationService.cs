// Stand-in for MvvmCross: the navigation service (MvvmCross.Navigation.IMvxNavigationService): creates the
// view model through the IoC container, runs Prepare/Initialize and hands it to the registered presenter.
using MvvmCross.IoC;
using MvvmCross.Presenters;
using MvvmCross.ViewModels;

namespace MvvmCross.Navigation
{
    public interface IMvxNavigationService
    {
        Task<bool> Navigate<TViewModel>(object presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel;

        Task<bool> Navigate<TViewModel, TParameter>(TParameter param, object presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>;

        Task<bool> Navigate(Type viewModelType, object presentationBundle = null, CancellationToken cancellationToken = default);

        /// <summary>Shows an existing view model, running Prepare and Initialize on it again.</summary>
        Task<bool> Navigate(IMvxViewModel viewModel, object presentationBundle = null, CancellationToken cancellationToken = default);

        Task<bool> CanNavigate<TViewModel>() where TViewModel : IMvxViewModel;

        Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default);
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

        public Task<bool> Navigate<TViewModel>(object presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel
            => Navigate(typeof(TViewModel), presentationBundle, cancellationToken);

        public Task<bool> Navigate<TViewModel, TParameter>(TParameter param, object presentationBundle = null, CancellationToken cancellationToken = default)
            where TViewModel : IMvxViewModel<TParameter>
        {
            var viewModel = (TViewModel)_ioc.IoCConstruct(typeof(TViewModel));
            viewModel.Prepare();
            viewModel.Prepare(param);
            return Show(viewModel, presentationBundle);
        }

        public Task<bool> Navigate(Type viewModelType, object presentationBundle = null, CancellationToken cancellationToken = default)
        {
            var viewModel = (IMvxViewModel)_ioc.IoCConstruct(viewModelType);
            viewModel.Prepare();
            return Show(viewModel, presentationBundle);
        }

        public Task<bool> Navigate(IMvxViewModel viewModel, object presentationBundle = null, CancellationToken cancellationToken = default)
        {
            viewModel.Prepare();
            return Show(viewModel, presentationBundle);
        }

        public Task<bool> CanNavigate<TViewModel>() where TViewModel : IMvxViewModel
            => Task.FromResult(_ioc.TryResolve<IMvxViewPresenter>(out var presenter) && presenter.CanShow(typeof(TViewModel)));

        public Task<bool> Close(IMvxViewModel viewModel, CancellationToken cancellationToken = default)
            => Presenter.Close(viewModel);

        private Task<bool> Show(IMvxViewModel viewModel, object presentationBundle)
        {
            // Like MvvmCross, Initialize is started here and not awaited; its task is kept on the view model.
            viewModel.InitializeTask = RunInitialize(viewModel);
            return Presenter.Show(new MvxViewModelRequest(viewModel, presentationBundle));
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
