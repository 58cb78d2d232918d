/*
 * Keeps a buffer of AnimationData entries and plays them as one animation, which runs in ordered
 * phases. Bindings call AddAnimations and RemoveAnimations to register or withdraw entries. A
 * caller runs BeginAnimation, then changes the view model, then CommitAnimation; Animate does
 * these three steps in order. CommitAnimation looks up the part types for the current
 * AnimationType and runs the matching entries one part type at a time. CurrentAnimationType stays
 * non-None until the commit finishes or is cancelled, and bindings check that value to choose
 * between animating and setting values directly.
 */
using Pelmerel.Mobile.Commons.Core.Extensions;
using MvvmCross;
using System.Threading.Tasks;
using System.Threading;
using System.Collections.Generic;
using System;
using System.Linq;
using Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Bindings;
using MvvmCross.Base;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management
{
    /// <summary>
    /// Object that tracks a collection of animatable values and
    /// can animate them simultaneously.
    /// </summary>
    public class AnimationManager : IAnimationManager
    {
        #region fields

        /// <summary>
        /// Keyed by AnimationData.GetPartTypeKey, so a new entry with the same key replaces the old
        /// one instead of being added twice.
        /// </summary>
        private readonly Dictionary<string, AnimationData> _bufferedAnimationData;
        /// <summary>
        /// The order of each list is the order in which CommitAnimation plays the parts.
        /// </summary>
        private Dictionary<AnimationType, List<AnimationPartType>> _animationTypeToAnimationPartTypes;

        private CancellationTokenSource _cancellationSource;
        private bool _isAnimating;

        #endregion

        #region properties

        /// <summary>
        /// Bindings read this to decide between direct value setting (None) and buffering for
        /// animation.
        /// </summary>
        public AnimationType CurrentAnimationType { get; set; }

        #endregion

        #region IAnimationManager implementation

        /// <inheritdoc />
        public event EventHandler<bool> IsAnimatingChanged;

        /// <inheritdoc />
        public bool IsAnimating
        {
            get { return _isAnimating; }
            // Raises the event only on a real change, so repeated true or false assignments notify
            // listeners once.
            private set
            {
                if (_isAnimating == value)
                    return;

                _isAnimating = value;

                IsAnimatingChanged?.Invoke(this, value);
            }
        }



        public AnimationManager()
        {
            InitializeAnimationConfiguration();
            _bufferedAnimationData = new Dictionary<string, AnimationData>();
        }

        private void InitializeAnimationConfiguration()
        {
            _animationTypeToAnimationPartTypes = new Dictionary<AnimationType, List<AnimationPartType>>();

            var defaultAnimationList = new List<AnimationPartType>
            {
                AnimationPartType.DirectSetAnimation
            };

            var valueScalingList = new List<AnimationPartType>
            {
                AnimationPartType.ChangeLayoutWidth,
                AnimationPartType.KpiValueFontScaling
            };

            var addFilterCaptionList = new List<AnimationPartType>
            {
                AnimationPartType.TableViewCollapse,
                AnimationPartType.SparklineState,
                AnimationPartType.FilterFlashing,
                AnimationPartType.KpiValueDirectSet
            };

            var sparklineStateChangeList = new List<AnimationPartType>
            {
                AnimationPartType.SparklineState
            };

            var scaledColumnChangeList = new List<AnimationPartType>
            {
                AnimationPartType.TableViewCollapse
            };

            // Only these five types have an entry; committing any other type makes the dictionary
            // lookup in CommitAnimation throw KeyNotFoundException.
            _animationTypeToAnimationPartTypes.Add(AnimationType.None, defaultAnimationList);
            _animationTypeToAnimationPartTypes.Add(AnimationType.KpiValueScaling, valueScalingList);
            _animationTypeToAnimationPartTypes.Add(AnimationType.AddFilterCaptions, addFilterCaptionList);
            _animationTypeToAnimationPartTypes.Add(AnimationType.SparklineStateChange, sparklineStateChangeList);
            _animationTypeToAnimationPartTypes.Add(AnimationType.ScaledColumnChange, scaledColumnChangeList);
        }

        public void AddAnimations(params AnimationData[] animationDatas)
        {
            foreach (var animData in animationDatas)
            {
                string key = animData.GetPartTypeKey();
                _bufferedAnimationData[key] = animData;
            }
        }

        /// <inheritdoc />
        public void RemoveAnimations(params AnimationData[] animationDatas)
        {
            if (animationDatas == null || animationDatas.Length == 0)
                return;

            if (_bufferedAnimationData.Count == 0)
                return;

            // Removal matches on binding id, not on the instances passed in, so every buffered
            // entry of the same binding is removed, including ones that replaced the given data.
            var idsToRemove = animationDatas.Select(x => x.AnimationBindingId).ToList();

            var localRemoveAnimationCollection =
                _bufferedAnimationData
                    .Where(x => idsToRemove.Contains(x.Value.AnimationBindingId))
                    .ToArray();

            foreach (var toRemove in localRemoveAnimationCollection)
            {
                _bufferedAnimationData.Remove(toRemove.Key);
            }
        }

        public async Task BeginAnimation(AnimationType animationType)
        {
            // A running animation is stopped first so that its direct-set parts reach their final
            // values before the new type takes over.
            if (CurrentAnimationType != AnimationType.None)
            {
                await StopCurrentAnimations();
            }

            CurrentAnimationType = animationType;
        }

        public async Task CommitAnimation()
        {
            IsAnimating = true;

            var animationType = CurrentAnimationType;

            // The token is kept in a field so that StopCurrentAnimations can cancel this commit
            // from a later BeginAnimation.
            _cancellationSource = new CancellationTokenSource();
            var cancellationSource = _cancellationSource;
            var cancellationToken = cancellationSource.Token;

            var animationPartTypes = _animationTypeToAnimationPartTypes[animationType];

            foreach (AnimationPartType animationPartType in animationPartTypes)
            {
                // Selects the entries whose flags include the current type and whose part matches
                // this phase; for AddFilterCaptions the TableViewCollapse entries all finish
                // before any SparklineState entry starts.
                var animationDatasToAnimate = _bufferedAnimationData.Values.Where(x =>
                    x.AnimationType.HasFlag(animationType)
                    && x.AnimationPartType == animationPartType)
                    .ToArray();

                if (animationDatasToAnimate.Any())
                {
                    var dispatcher = Mvx.IoCProvider.Resolve<IMvxMainThreadAsyncDispatcher>();

                    // Each executor is run on the main thread; the Task.Run wrappers run in
                    // parallel within one phase.
                    var taskList = animationDatasToAnimate
                        .Select(x => Task.Run(async () =>
                        {
                            await dispatcher.ExecuteOnMainThreadAsync(async () =>
                            {
                                await x.AnimationExecutor.ExecuteAsync(cancellationToken);
                            }, true);
                        }, cancellationToken));

                    var handle = Task.WhenAll(taskList);

                    try
                    {
                        await handle;

                        // After a cancel, this commit exits without resetting CurrentAnimationType
                        // or IsAnimating; the canceller owns that state.
                        if (cancellationSource.IsCancellationRequested)
                            return;
                    }
                    catch (TaskCanceledException)
                    {
                        // The commit ends early here, and CurrentAnimationType keeps its value.
                        IsAnimating = false;
                        return;
                    }
                }
            }

            // Reached only when every phase has finished without cancellation.
            CurrentAnimationType = AnimationType.None;
            IsAnimating = false;
        }

        private async Task StopCurrentAnimations()
        {
            // If no commit is running, nothing is cancelled and the buffered entries are left
            // alone.
            if (IsAnimating == false)
                return;

            // Only DirectSetAnimation parts count as skippable, because they can jump straight to
            // their end values.
            var animationDataWhichCanBeSkipped = _bufferedAnimationData.Values.Where(x =>
                x.AnimationType.HasFlag(CurrentAnimationType)
                && x.AnimationPartType == AnimationPartType.DirectSetAnimation).ToArray();

            if (animationDataWhichCanBeSkipped.Any())
            {
                // The cancel happens only when skippable entries exist; otherwise the running
                // commit continues and IsAnimating stays true.
                _cancellationSource.Cancel();

                // A fresh token that is never cancelled lets these executors finish even though
                // the commit token was just cancelled.
                var taskList = animationDataWhichCanBeSkipped.Select(
                    x => x.AnimationExecutor.ExecuteAsync(
                        new CancellationTokenSource().Token));

                var handle = Task.WhenAll(taskList);

                try
                {
                    await handle;
                }
                catch (TaskCanceledException)
                {
                    // ignored
                }

                // Setting false raises IsAnimatingChanged, which AnimatableBindingSkippingInit
                // uses to unregister its entries.
                IsAnimating = false;
            }
        }

        /// <inheritdoc />
        public async Task Animate(AnimationType animationType, Action animatedAction)
        {
            // The action runs between begin and commit, so the property changes it makes reach the
            // bindings while CurrentAnimationType is non-None.
            await BeginAnimation(animationType);

            animatedAction?.Invoke();

            await CommitAnimation();
        }

        public async Task CancelCurrentAnimation()
        {
            // CurrentAnimationType is reset even when nothing was animating, which makes the
            // bindings set values directly again.
            await StopCurrentAnimations();

            CurrentAnimationType = AnimationType.None;
        }

        #endregion
    }
}
