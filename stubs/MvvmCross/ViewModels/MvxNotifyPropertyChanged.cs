// Stand-in for MvvmCross: property change notification raised on the main thread
// (MvvmCross.ViewModels.MvxNotifyPropertyChanged).
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using MvvmCross.Base;

namespace MvvmCross.ViewModels
{
    public abstract class MvxNotifyPropertyChanged : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Sets the field and raises PropertyChanged; false when the value was already equal.</summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        public Task RaisePropertyChanged<T>(Expression<Func<T>> property)
            => RaisePropertyChanged(GetPropertyName(property));

        /// <summary>
        /// MvvmCross lets ShouldAlwaysRaiseInpcOnUserInterfaceThread turn off main-thread raising,
        /// but this stub always raises the event through MvxMainThread.Run.
        /// </summary>
        public Task RaisePropertyChanged([CallerMemberName] string whichProperty = "")
            => MvxMainThread.Run(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(whichProperty)));

        protected void InvokeOnMainThread(Action action) => MvxMainThread.Run(action);

        private static string GetPropertyName<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression unary ? unary.Operand : property.Body;
            return body is MemberExpression member
                ? member.Member.Name
                : throw new ArgumentException("The expression must name a property", nameof(property));
        }
    }
}
