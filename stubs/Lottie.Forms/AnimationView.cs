// Stand-in for Lottie.Forms' AnimationView: a View carrying the animation and its playback settings; playing it is the platform renderer's work.
using Xamarin.Forms;

namespace Lottie.Forms
{
    public enum AnimationSource
    {
        EmbeddedResource
    }

    public enum RepeatMode
    {
        Restart,
        Reverse
    }

    public class AnimationView : View
    {
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(object), typeof(AnimationView));

        public static readonly BindableProperty AnimationSourceProperty =
            BindableProperty.Create(nameof(AnimationSource), typeof(AnimationSource), typeof(AnimationView), AnimationSource.EmbeddedResource);

        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(AnimationView), true);

        public static readonly BindableProperty RepeatModeProperty =
            BindableProperty.Create(nameof(RepeatMode), typeof(RepeatMode), typeof(AnimationView), RepeatMode.Restart);

        /// <summary>
        /// With AnimationSource.EmbeddedResource, the name of the JSON resource.
        /// </summary>
        public object Animation
        {
            get => GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        public AnimationSource AnimationSource
        {
            get => (AnimationSource)GetValue(AnimationSourceProperty);
            set => SetValue(AnimationSourceProperty, value);
        }

        public bool AutoPlay
        {
            get => (bool)GetValue(AutoPlayProperty);
            set => SetValue(AutoPlayProperty, value);
        }

        public RepeatMode RepeatMode
        {
            get => (RepeatMode)GetValue(RepeatModeProperty);
            set => SetValue(RepeatModeProperty, value);
        }
    }
}
