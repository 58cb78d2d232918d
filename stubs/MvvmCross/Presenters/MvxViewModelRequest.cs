// Stand-in for MvvmCross: a request to show a view model (MvvmCross.ViewModels.MvxViewModelRequest).
namespace MvvmCross.ViewModels
{
    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(IMvxViewModel viewModel)
        {
            ViewModel = viewModel;
            ViewModelType = viewModel.GetType();
        }

        public Type ViewModelType { get; }
        public IMvxViewModel ViewModel { get; }
    }
}
