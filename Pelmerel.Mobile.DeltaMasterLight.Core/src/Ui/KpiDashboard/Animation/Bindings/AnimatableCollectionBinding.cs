using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Pelmerel.Mobile.Commons.Core.Extensions;
using Pelmerel.Mobile.DeltaMasterLight.Core.Common.Mvx;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management;
using MvvmCross;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Bindings
{
    /// <summary>
    /// Creates a collection binding for animations which binds to a notifying collection which exists on the 
    /// data context.
    /// When recieved a property change notification the object will listen to collection change actions of the property,
    /// which are not avaiable as property change notifcations.
    /// If the collection change relates to resetting or initialization of the collection, a animation will be evoked on the animation target view.
    /// </summary>
    /// <typeparam name="TDataContext">The data context type. Must be MvxNotifyPropertyChanged.</typeparam>
    /// <typeparam name="TCollectionItemType">The item type of the collection</typeparam>
    public class
        AnimatableCollectionBinding<TDataContext, TCollectionItemType> : AnimatableBinding<TDataContext>
        where TDataContext : MvxViewModel
    {
        /// <summary>
        /// Used with Equals in the property handler, so a null name throws on the first property
        /// change.
        /// </summary>
        private readonly string _propertyToObserve;
        /// <summary>
        /// Collection changes wait here until an animation part or an idle manager applies them to
        /// BufferedCollection.
        /// </summary>
        private readonly List<NotifyCollectionChangedEventArgs> _cachedCollectionChanges;

        private IEnumerable<TCollectionItemType> _collection;
        private INotifyCollectionChanged _collectionAsNotifier;

        /// <summary>
        /// The view binds to this copy, which lags the source collection until buffered changes are
        /// applied.
        /// </summary>
        public CustomMvxObservableCollection<TCollectionItemType> BufferedCollection { get; set; }

        /// <param name="dataContext">The data context whose collection should bind</param>
        /// <param name="instantValueSetter">Delegate which sets the initial value without animation for the collection property</param>
        /// <param name="animationDataGetter">Delegate which is able to generate animation data for the collection property </param>
        /// <param name="onPrepareGroupsChange">
        /// Callback to be invoked before a monitored change in a bound collection
        /// binding for a concatenator or default lists
        /// </param>
        /// <param name="onGroupsChanged">
        /// Callback to be invoked after a monitored change in a bound collection
        /// binding for a concatenator or default lists
        /// </param>
        /// <param name="propertyToObserve">
        /// Name of the collection property which is a <see cref="INotifyCollectionChanged"/>
        /// </param>
        public AnimatableCollectionBinding(
            TDataContext dataContext,
            Action instantValueSetter,
            Func<IList<AnimationData>> animationDataGetter,
            Func<Task> onPrepareGroupsChange,
            Action onGroupsChanged,
            string propertyToObserve)
        {
            if (instantValueSetter == null)
                throw new ArgumentNullException(nameof(instantValueSetter));

            if (animationDataGetter == null)
                throw new ArgumentNullException(nameof(animationDataGetter));

            _cachedCollectionChanges = new List<NotifyCollectionChangedEventArgs>();
            _propertyToObserve = propertyToObserve;

            // Calls the parameterless base constructor, so the checks and assignments the other
            // constructor performs are repeated here.
            PropertiesToObserve = propertyToObserve == null ? new List<string>() : new List<string> { propertyToObserve };

            InstantValueSetter = instantValueSetter;
            // The getter is called once; every refresh reuses these same entries and reassigns
            // their executors.
            var animationDatas = animationDataGetter();

            AnimationDataGetter = () => GetAnimationData(animationDatas, onPrepareGroupsChange, onGroupsChanged);

            DataContext = dataContext;
        }

        private IList<AnimationData> GetAnimationData(IList<AnimationData> animationDatas, 
            Func<Task> onPrepareGroupsChange, Action onGroupsChanged)
        {
            animationDatas.Apply(x =>
            {
                x.AnimationExecutor = new DelegateAnimationExecutor(async cancellationToken =>
                {
                    // The prepare callback starts before changes are applied and is awaited after,
                    // so it can run around the update.
                    var onPrepareGroupsChangeTask = onPrepareGroupsChange?.Invoke();

                    ApplyBufferedChanges();
                    onGroupsChanged?.Invoke();

                    if (onPrepareGroupsChangeTask != null)
                        await onPrepareGroupsChangeTask;
                });
            });

            return animationDatas;
        }

        protected override void OnNewDataContext()
        {
            RefreshAnimationData();
            InitializeBufferedCollection();
        }

        protected override void OnDataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_propertyToObserve.Equals(e.PropertyName))
            {
                InitializeBufferedCollection();
            }
        }

        private void ApplyBufferedChanges()
        {
            // Copied and cleared at once so changes that arrive while the dispatch is pending go
            // into the next batch.
            var cachedChanges = _cachedCollectionChanges.ToArray();
            _cachedCollectionChanges.Clear();

            var mainThreadDispatcher = Mvx.IoCProvider.Resolve<MvvmCross.Base.IMvxMainThreadAsyncDispatcher>();

            mainThreadDispatcher.ExecuteOnMainThreadAsync(() =>
            {
                // Any reset in the batch makes the earlier changes meaningless, so the copy is
                // rebuilt from the source instead.
                if (cachedChanges.Any(x => x.Action == NotifyCollectionChangedAction.Reset))
                {
                    SetInitialItems();
                }
                else
                {
                    // Changes are replayed in arrival order because each index refers to the
                    // collection state after the previous change.
                    foreach (NotifyCollectionChangedEventArgs change in cachedChanges)
                    {
                        if (change.Action == NotifyCollectionChangedAction.Add)
                        {
                            BufferedCollection.InsertItems(change.NewStartingIndex, change.NewItems?.OfType<TCollectionItemType>());
                        }
                        else if (change.Action == NotifyCollectionChangedAction.Remove)
                        {
                            // Assumes OldItems is set for Remove, as collection change events
                            // normally provide.
                            BufferedCollection.RemoveRange(change.OldStartingIndex, change.OldItems.Count);
                        }
                        else if (change.Action == NotifyCollectionChangedAction.Move)
                        {
                            BufferedCollection.Move(change.OldStartingIndex, change.NewStartingIndex);
                        }
                        else if (change.Action == NotifyCollectionChangedAction.Replace)
                        {
                            BufferedCollection.ReplaceAt(change.NewStartingIndex, change.NewItems?.OfType<TCollectionItemType>());
                        }
                    }
                }
            }, true);
        }

        private void SetInitialItems()
        {
            // Clearing before refilling makes the copy equal to the current source; a null source
            // leaves it empty.
            if (BufferedCollection.Count > 0)
                BufferedCollection.Clear();

            _collection?.Apply(x => BufferedCollection.Add(x));
        }

        private void InitializeBufferedCollection()
        {
            // Changes queued for the old collection are dropped, since they would not fit the new
            // one.
            if (_cachedCollectionChanges.Count > 0)
            {
                _cachedCollectionChanges.Clear();
            }

            if (_collectionAsNotifier != null)
            {
                // Detached first so an old collection cannot keep feeding changes into this
                // binding.
                _collectionAsNotifier.CollectionChanged -= OnCollectionChanged;
            }

            _collection = GetDataContextCollection();
            _collectionAsNotifier = GetNotifyCollection();

            if (_collectionAsNotifier != null)
            {
                _collectionAsNotifier.CollectionChanged += OnCollectionChanged;
            }

            // Created only once, so views bound to BufferedCollection keep the same instance when
            // the source is swapped.
            if (BufferedCollection == null)
                BufferedCollection = _collection != null
                    ? new CustomMvxObservableCollection<TCollectionItemType>(_collection)
                    : new CustomMvxObservableCollection<TCollectionItemType>();
            else
            {
                SetInitialItems();
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _cachedCollectionChanges.Add(e);

            // With no animation active the change is shown right away; otherwise it waits for this
            // binding's animation part.
            if (AnimationManager.CurrentAnimationType == AnimationType.None)
            {
                ApplyBufferedChanges();
            }
        }

        private INotifyCollectionChanged GetNotifyCollection()
        {
            return _collection as INotifyCollectionChanged;
        }

        private IEnumerable<TCollectionItemType> GetDataContextCollection()
        {
            var dataContext = DataContext;
            var propertyName = _propertyToObserve;

            // Looked up by reflection each time, so a missing property or an item type that does
            // not match gives null.
            var propertyInfo = dataContext?.GetType().GetProperty(propertyName);

            var value = propertyInfo?.GetValue(dataContext);

            var collection = value as IEnumerable<TCollectionItemType>;
            return collection;
        }

        public override void Dispose()
        {
            // Detached before base cleanup, which sets DataContext to null.
            if (_collectionAsNotifier != null)
            {
                _collectionAsNotifier.CollectionChanged -= OnCollectionChanged;
            }

            base.Dispose();
        }
    }
}
