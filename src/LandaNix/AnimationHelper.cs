/*
 * Runs 0.4-second double animations on dependency properties and, when each finishes or all are
 * cancelled, pins the property at its last animated value. Each started clock is kept in
 * _activeAnimations with its element and property, so AnimationCompleted and RemoveAll can find
 * what to freeze, and HasActiveClock reports whether any remain.
 */
namespace LandaNix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Media.Animation;

    public class AnimationHelper
    {
        private Dictionary<AnimationClock, ActiveAnimationInfo> _activeAnimations = new Dictionary<AnimationClock, ActiveAnimationInfo>();

        private void AnimationCompleted(object sender, EventArgs e)
        {
            AnimationClock clock = (AnimationClock)sender;
            ActiveAnimationInfo animationInfo = this._activeAnimations[clock];

            // A later animation on the same element and property has replaced this clock, so the
            // property is left to it.
            if (this._activeAnimations.Any(p => p.Key != clock && p.Value.element == animationInfo.element && p.Value.dp == animationInfo.dp))
            {
                this._activeAnimations.Remove(clock);
                return;
            }

            // The current animation is finished, copy the animated value to the element.
            Object currentValue = animationInfo.element.GetValue(animationInfo.dp);
            // Removing the animation would drop the property back to its base value, so the value
            // read just before is written back as the local value.
            animationInfo.element.BeginAnimation(animationInfo.dp, null);
            animationInfo.element.SetValue(animationInfo.dp, currentValue);

            // Remove the clock.
            animationInfo.element.ApplyAnimationClock(
                animationInfo.dp,
                null);
            this._activeAnimations.Remove(clock);
        }

        public bool HasActiveClock()
        {
            return this._activeAnimations.Count > 0;
        }

        public void BeginAnimation(
            UIElement element,
            DependencyProperty dp,
            double to,
            double accelerationRatio,
            double decelerationRatio)
        {
            // Only To is set, so each animation starts from the property's current value; the
            // completion handler is attached before the clock is created so the new clock raises
            // it.
            DoubleAnimation animation = new DoubleAnimation();
            animation.To = to;
            animation.Duration = new Duration(TimeSpan.FromSeconds(0.4));
            animation.AccelerationRatio = accelerationRatio;
            animation.DecelerationRatio = decelerationRatio;
            animation.Completed += AnimationCompleted;
            AnimationClock clock = animation.CreateClock();
            element.ApplyAnimationClock(dp, clock);

            this._activeAnimations.Add(
                clock,
                new ActiveAnimationInfo()
                {
                    element = element,
                    dp = dp,
                    animation = animation,
                });
        }

        public void RemoveAll()
        {
            if (this._activeAnimations.Count == 0)
            {
                return;
            }

            // Each property is frozen at its current value before its clock is stopped; the
            // dictionary is cleared only after the loop, since removing keys while enumerating
            // them is not allowed.
            foreach (var clock in this._activeAnimations.Keys)
            {
                ActiveAnimationInfo animationInfo = this._activeAnimations[clock];
                Object currentValue = animationInfo.element.GetValue(animationInfo.dp);
                animationInfo.element.BeginAnimation(animationInfo.dp, null);
                animationInfo.element.SetValue(animationInfo.dp, currentValue);
                animationInfo.element.ApplyAnimationClock(animationInfo.dp, null);
                clock.Controller.Stop();
            }

            this._activeAnimations.Clear();
        }
    }
}
