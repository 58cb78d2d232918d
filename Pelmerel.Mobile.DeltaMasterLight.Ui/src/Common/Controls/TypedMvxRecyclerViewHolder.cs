using System;
using Android.Views;
using MvvmCross.DroidX.RecyclerView;
using MvvmCross.Platforms.Android.Binding.BindingContext;

namespace Pelmerel.Mobile.DeltaMasterLight.Ui.Common.Controls
{
    /// <summary>
    /// View holder with a typed data context. LastKnownDataContext is the current data context,
    /// or, while the holder has none (detached or recycled), the last one it had; it is null only
    /// before the first data context arrives.
    /// </summary>
    public abstract class TypedMvxRecyclerViewHolder<T> : MvxRecyclerViewHolder where T : class
    {
        private T _lastKnownDataContext;

        protected TypedMvxRecyclerViewHolder(View itemView, IMvxAndroidBindingContext context) : base(itemView, context)
        {
            BindingContext.DataContextChanged += OnTypedDataContextChanged;
        }

        public new T DataContext
        {
            get => base.DataContext as T;
            set => base.DataContext = value;
        }

        /// <summary>
        /// Read from the binding context first, so bound values that arrive while a new data
        /// context is being applied already see it.
        /// </summary>
        public T LastKnownDataContext => DataContext ?? _lastKnownDataContext;

        private void OnTypedDataContextChanged(object sender, EventArgs e)
        {
            // A null data context keeps the last known one.
            if (DataContext is { } dataContext)
            {
                _lastKnownDataContext = dataContext;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && BindingContext != null)
            {
                BindingContext.DataContextChanged -= OnTypedDataContextChanged;
            }
            base.Dispose(disposing);
        }
    }
}
