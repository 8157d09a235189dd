namespace LandaNix
{
    using System.Windows;
    using System.Windows.Media.Animation;

    /// <summary>
    /// An animation AnimationHelper runs: the element, its animated property and the animation.
    /// </summary>
    public class ActiveAnimationInfo
    {
        public UIElement element;
        public DependencyProperty dp;
        public AnimationTimeline animation;
    }
}
