// Stand-in for MvvmCross: view model bases and their lifecycle (MvvmCross.ViewModels.MvxViewModel).
namespace MvvmCross.ViewModels
{
    /// <summary>
    /// MvvmCross's own IMvxViewModel also declares ViewCreated, ViewAppearing, ViewDisappearing and
    /// ViewDisappeared, which this stub lacks.
    /// </summary>
    public interface IMvxViewModel
    {
        void ViewAppeared();
        void ViewDestroy(bool viewFinishing = true);
        void Prepare();
        Task Initialize();
    }

    public interface IMvxViewModel<in TParameter> : IMvxViewModel
    {
        void Prepare(TParameter parameter);
    }

    public abstract class MvxViewModel : MvxNotifyPropertyChanged, IMvxViewModel
    {
        public virtual void ViewAppeared()
        {
        }

        public virtual void ViewDestroy(bool viewFinishing = true)
        {
        }

        public virtual void Prepare()
        {
        }

        public virtual Task Initialize() => Task.CompletedTask;
    }

    public abstract class MvxViewModel<TParameter> : MvxViewModel, IMvxViewModel<TParameter>
    {
        public abstract void Prepare(TParameter parameter);
    }
}
