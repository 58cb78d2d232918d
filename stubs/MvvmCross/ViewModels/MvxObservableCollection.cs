// Stand-in for MvvmCross: an ObservableCollection whose events can be suppressed and are raised on the
// main thread (MvvmCross.ViewModels.MvxObservableCollection<T>).
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using MvvmCross.Base;

namespace MvvmCross.ViewModels
{
    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
        private int _suppressionCount;

        public MvxObservableCollection()
        {
        }

        public MvxObservableCollection(IEnumerable<T> items) : base(items)
        {
        }

        /// <summary>No CollectionChanged/PropertyChanged is raised until the returned handle is disposed.</summary>
        public IDisposable SuppressEvents()
        {
            Interlocked.Increment(ref _suppressionCount);
            return new Suppression(this);
        }

        public void RemoveRange(int start, int count)
        {
            if (start < 0 || count < 0 || start + count > Count)
                throw new ArgumentOutOfRangeException(nameof(start));
            if (count == 0)
                return;
            var removed = this.Skip(start).Take(count).ToList();
            using (SuppressEvents())
            {
                for (var i = 0; i < count; i++)
                    RemoveAt(start);
            }
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removed, start));
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (_suppressionCount > 0)
                return;
            MvxMainThread.Run(() =>
            {
                base.OnCollectionChanged(e);
                base.OnPropertyChanged(new PropertyChangedEventArgs(nameof(Count)));
                base.OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            });
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Count and Item[] are raised with each collection change above.
        }

        private sealed class Suppression : IDisposable
        {
            private MvxObservableCollection<T> _owner;

            public Suppression(MvxObservableCollection<T> owner)
            {
                _owner = owner;
            }

            public void Dispose()
            {
                var owner = Interlocked.Exchange(ref _owner, null);
                if (owner != null)
                    Interlocked.Decrement(ref owner._suppressionCount);
            }
        }
    }
}
