/*
 * Holds one animation's binding id, animation type, part type and executor; GetPartTypeKey joins
 * the first three, separated by dots, into one string key.
 */
using System;

namespace Pelmerel.Mobile.DeltaMasterLight.Core.Ui.KpiDashboard.Animation.Management
{
    public class AnimationData
    {
        public Guid AnimationBindingId { get; set; }

        public AnimationType AnimationType { get; set; }

        public AnimationPartType AnimationPartType { get; set; }

        public IAnimationExecutor AnimationExecutor { get; set; }

        public string GetPartTypeKey()
        {
            return $"{AnimationBindingId}.{AnimationType}.{AnimationPartType}";
        }
    }
}
