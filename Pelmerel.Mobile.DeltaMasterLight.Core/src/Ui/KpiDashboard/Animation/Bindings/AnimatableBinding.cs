using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management;
using MvvmCross;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Bindings
{
    /// <summary>
    /// Represents an animatable binding which observes a single context property
    /// and creates animation data from it.
    /// </summary>
    /// <typeparam name="TDataContext">The data context type. Must be MvxNotifyPropertyChanged.</typeparam>
    public class AnimatableBinding<TDataContext> : IDisposable where TDataContext : MvxViewModel
    {
        #region fields

        /// <summary>
        /// Resolved from the IoC container in the parameterless constructor, so a manager must be
        /// registered before any binding is created.
        /// </summary>
        protected IAnimationManager AnimationManager;
        protected IList<string> PropertiesToObserve;
        protected Action InstantValueSetter;
        protected Func<IList<AnimationData>> AnimationDataGetter;
        /// <summary>
        /// Remembered so the same instances can later be removed from the manager by binding id.
        /// </summary>
        private IList<AnimationData> _animationDatas;
        private TDataContext _dataContext;

        #endregion

        #region properties

        /// <summary>
        /// Guid that is used to identify animations which belong to this binding
        /// from the animation manager
        /// </summary>
        public Guid Id { get; }

        // ReSharper disable once MemberCanBePrivate.Global
        /// <summary>
        /// The data context whose properties should be bound
        /// </summary>
        public TDataContext DataContext
        {
            get => _dataContext;
            set
            {
                if (_dataContext == value)
                    return;

                // Unsubscribing from the old context first keeps one binding from reacting to two
                // view models.
                if (_dataContext != null)
                    _dataContext.PropertyChanged -= OnDataContextPropertyChanged;

                _dataContext = value;

                if (_dataContext != null)
                {
                    _dataContext.PropertyChanged += OnDataContextPropertyChanged;

                    // Runs only for a non-null context; clearing the context leaves the view as it
                    // is.
                    OnNewDataContext();
                }
            }
        }

        #endregion

        #region constructors

        // ReSharper disable once MemberCanBeProtected.Global
        protected AnimatableBinding()
        {
            AnimationManager = Mvx.IoCProvider.Resolve<IAnimationManager>();

            // A new id per binding instance lets the manager remove exactly this binding's
            // entries.
            Id = Guid.NewGuid();
        }

        /// <param name="dataContext">The data context whose properties should bind</param>
        /// <param name="instantValueSetter">Delegate which sets the initial value without animation for the bound properties</param>
        /// <param name="animationDataGetter">Delegate which is able to provide animation data for any observed data context properties</param>
        /// <param name="propertiesToObserve">
        /// Data context property name which should be observed for
        /// making new entries in the animation manager
        /// </param>
        public AnimatableBinding(
            TDataContext dataContext,
            Action instantValueSetter,
            Func<IList<AnimationData>> animationDataGetter,
            params string[] propertiesToObserve) : this()
        {
            InstantValueSetter = instantValueSetter ?? throw new ArgumentNullException(nameof(instantValueSetter));
            AnimationDataGetter = animationDataGetter ?? throw new ArgumentNullException(nameof(animationDataGetter));
            // A null params array becomes an empty list, so the property-changed handler can
            // always call Contains.
            PropertiesToObserve = propertiesToObserve?.ToList() ?? new List<string>();

            // Assigned last because the setter calls OnNewDataContext, which needs the setter and
            // getter delegates set above.
            DataContext = dataContext;
        }

        #endregion

        #region virtual and overridable methods

        /// <summary>
        /// Event which is called whenever a new data context is set for this binding.
        /// </summary>
        protected virtual void OnNewDataContext()
        {
            RefreshAnimationData();

            InvokeOnSetInitialValues();
        }

        /// <summary>
        /// Removes old animation data, sets new one from delegate, sets different instance id for this binding
        /// in case anything has been setup accidentally with a different object having same instance id 
        /// and add new animation data into animation manager.
        /// </summary>
        protected virtual void RefreshAnimationData()
        {
            // Old entries are removed before new ones are fetched, while _animationDatas still
            // holds the previous list.
            UnregisterPropertyChangeAnimations();

            _animationDatas = AnimationDataGetter();
            if (_animationDatas != null)
            {
                foreach (AnimationData animationData in _animationDatas)
                {
                    // Stamping the id ties the entries to this binding so RemoveAnimations can
                    // find them later.
                    animationData.AnimationBindingId = Id;
                }
            }

            RegisterPropertyChangeAnimations();
        }
        /// <summary>
        /// Evokes the <see cref="InstantValueSetter"/>
        /// </summary>
        protected void InvokeOnSetInitialValues()
        {
            InstantValueSetter();
        }

        /// <summary>
        /// Adds animation data into <see cref="AnimationManager"/>.
        /// </summary>
        protected void RegisterPropertyChangeAnimations()
        {
            if (_animationDatas == null)
                return;

            AnimationData[] animationDatas =
                _animationDatas
                    .ToArray();

            AnimationManager.AddAnimations(animationDatas);
        }

        /// <summary>
        /// Removes animation data from <see cref="AnimationManager"/>.
        /// </summary>
        protected void UnregisterPropertyChangeAnimations()
        {
            if (_animationDatas == null)
                return;

            AnimationData[] animationDatas =
                _animationDatas
                    .ToArray();

            AnimationManager.RemoveAnimations(animationDatas);
        }

        #endregion

        #region event handlers

        /// <summary>
        /// Event gets called whenever a new data context is set and something
        /// in the data context changes.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected virtual void OnDataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertiesToObserve.Contains(e.PropertyName))
            {
                // While an animation type is active the change is left to the registered animation
                // parts instead of being set at once.
                if (AnimationManager.CurrentAnimationType == AnimationType.None)
                {
                    InvokeOnSetInitialValues();
                }
            }
        }

        #endregion

        public virtual void Dispose()
        {
            // Must run before the list is cleared below, or the manager would keep this binding's
            // entries.
            UnregisterPropertyChangeAnimations();

            DataContext = null;

            if (_animationDatas != null && _animationDatas.Count > 0)
            {
                _animationDatas.Clear();
            }

            if (PropertiesToObserve.Count > 0)
            {
                PropertiesToObserve.Clear();
            }
        }
    }
}
