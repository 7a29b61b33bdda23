/*
 * Code-behind for one plan card, whose button and spinner bind to this view's Command,
 * CommandParameter and CommandIsBusy. When the busy state changes, the card fades and disables
 * itself and shows the spinner only if its own plan, taken from CommandParameter, matches
 * ActiveSubscription. AnimateSubscribeButton caches the button's full bounds and text colour,
 * shrinks the button into a circle while busy, then restores it.
 */
using ChartBuilder.Core.Enum;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SubscriptionView : CommandView
    {
        /// <summary>
        /// Captured only once, at the first shrink, so later shrinks never overwrite the full-size
        /// bounds with a partly shrunk size.
        /// </summary>
        private Rectangle? _subscribeButtonFullSize;
        private Color _subscribeButtonTextColor;

        /// <summary>
        /// A null CommandParameter counts as Free.
        /// </summary>
        private ChartBuilderSubscriptionType CommandSubscription =>
            CommandParameter == null ? ChartBuilderSubscriptionType.None : (ChartBuilderSubscriptionType) CommandParameter;

        public SubscriptionView()
        {
            InitializeComponent();
        }

        public ChartBuilderSubscriptionType ActiveSubscription
        {
            get => (ChartBuilderSubscriptionType) GetValue(ActiveSubscriptionProperty);
            set
            {
                // Returning early on an equal value skips the set and a duplicate change
                // notification.
                if (ActiveSubscription == value)
                {
                    return;
                }

                SetValue(ActiveSubscriptionProperty, value);
                OnPropertyChanged(nameof(ActiveSubscription));
            }
        }

        public static readonly BindableProperty ActiveSubscriptionProperty =
            BindableProperty.Create(nameof(ActiveSubscription),
                typeof(ChartBuilderSubscriptionType),
                typeof(CommandView),
                null,
                BindingMode.TwoWay);

        protected override void OnCommandBusyChanged()
        {
            // Only the card whose plan matches the active subscription shows the spinner, so the
            // other cards stay plain while one purchase is busy.
            if (ActiveSubscription == CommandSubscription)
            {
                _activityIndicator.IsVisible = true;
            }
            else
            {
                _activityIndicator.IsVisible = false;
            }
            
            IsEnabled = !CommandIsBusy;
            Opacity = CommandIsBusy ? 0.4 : 1;
        }

        private void AnimateSubscribeButton()
        {
            if (CommandIsBusy)
            {
                if (!_subscribeButtonFullSize.HasValue)
                {
                    _subscribeButtonFullSize = _subscribeButton.Bounds;
                    _subscribeButtonTextColor = _subscribeButton.TextColor;
                }

                // Centres a square with sides twice the corner radius. For example, X=10,
                // Width=216 and CornerRadius=20 give newX=98, and 98+20 equals the old centre,
                // 118.
                var newX = _subscribeButton.Bounds.X + _subscribeButton.Bounds.Width / 2 - _subscribeButton.CornerRadius;

                _subscribeButton.TextColor = Color.Transparent;

                _subscribeButton.LayoutTo(new Rectangle(newX,
                        _subscribeButton.Y,
                        _subscribeButton.CornerRadius * 2,
                        _subscribeButton.CornerRadius * 2),
                    250, Easing.Linear);
            }
            else
            {
                // Restores the cached colour and size but keeps the current Y.
                _subscribeButton.TextColor = _subscribeButtonTextColor;

                _subscribeButton.LayoutTo(new Rectangle(_subscribeButtonFullSize.Value.X,
                        _subscribeButton.Y,
                        _subscribeButtonFullSize.Value.Width,
                        _subscribeButtonFullSize.Value.Height),
                    250, Easing.Linear);
            }
        }
    }
}
