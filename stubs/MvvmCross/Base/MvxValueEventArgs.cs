// Stand-in for MvvmCross: event args carrying a value (MvvmCross.Base.MvxValueEventArgs<T>).
namespace MvvmCross.Base
{
    public class MvxValueEventArgs<T> : EventArgs
    {
        public MvxValueEventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }
}
