// Stand-in for MvvmCross: a request to show a view model (MvvmCross.ViewModels.MvxViewModelRequest).
namespace MvvmCross.ViewModels
{
    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(IMvxViewModel viewModel, object presentationBundle = null)
        {
            ViewModel = viewModel;
            ViewModelType = viewModel.GetType();
            PresentationBundle = presentationBundle;
        }

        public Type ViewModelType { get; }
        public IMvxViewModel ViewModel { get; }
        public object PresentationBundle { get; }
    }
}
