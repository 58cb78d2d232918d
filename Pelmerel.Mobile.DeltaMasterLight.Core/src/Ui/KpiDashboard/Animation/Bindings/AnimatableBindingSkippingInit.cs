using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management;
using MvvmCross.ViewModels;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Bindings
{
    /// <summary>
    /// Almost an animatable binding, but skips the InstantValue Setter when the data context has been changed.
    /// So only the animation data observables are employed.
    /// 
    /// Meant to be used with collection view cells, because only animation observables are important for
    /// recieving animations on cells without data context. Other than animatable bindings.
    /// </summary>
    /// <typeparam name="TDataContext">The data context type. Must be MvxNotifyPropertyChanged.</typeparam>
    public class AnimatableBindingSkippingInit<TDataContext> : AnimatableBinding<TDataContext>
        where TDataContext : MvxViewModel
    {
        /// <summary>
        /// Always true, so the instant setter here runs only when no animation type is active.
        /// </summary>
        private readonly bool _skipInstantSetter = true;

        public AnimatableBindingSkippingInit(TDataContext dataContext, Action instantValueSetter, 
            Func<IList<AnimationData>> animationDataGetter, params string[] propertiesToObserve) 
            : base(dataContext, instantValueSetter, animationDataGetter, propertiesToObserve)
        {
            // The subscription is removed again in Dispose; without it the manager would keep this
            // binding alive.
            AnimationManager.IsAnimatingChanged += AnimationManager_IsAnimatingChanged;
        }

        private void AnimationManager_IsAnimatingChanged(object sender, bool e)
        {
            // When an animation finishes, this binding's entries are removed so that only property
            // changes made during the next animation register them again.
            if (e == false)
            {
                UnregisterPropertyChangeAnimations();
            }
        }

        /// <summary>
        /// Event which is called whenever a new data context is set for this binding.
        /// </summary>
        protected override void OnNewDataContext()
        {
            // Refreshing stamps and registers the new entries; the unregister that follows keeps
            // them out of the manager until a watched property changes.
            RefreshAnimationData();

            UnregisterPropertyChangeAnimations();

            if (_skipInstantSetter == false ||
                AnimationManager.CurrentAnimationType == AnimationType.None)
            {
                InvokeOnSetInitialValues();
            }
        }

        protected override void OnDataContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (PropertiesToObserve.Contains(e.PropertyName))
            {
                if (AnimationManager.CurrentAnimationType == AnimationType.None)
                {
                    InvokeOnSetInitialValues();
                }
                else
                {
                    // Registering only on change means the cell takes part in an animation only
                    // when its own value changed during it.
                    RegisterPropertyChangeAnimations();
                }
            }
        }

        public override void Dispose()
        {
            // Runs base cleanup first, then detaches from the manager event.
            base.Dispose();

            AnimationManager.IsAnimatingChanged -= AnimationManager_IsAnimatingChanged;
        }
    }
}
