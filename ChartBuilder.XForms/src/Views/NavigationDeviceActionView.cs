/*
 * One action of an external controller (previous or next page or song) on the controller mapping
 * page: it names the direction and shows the key mapped to the action. The page marks the tapped
 * one as selected, which gives it the accent border while the next key press is mapped to it.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Resources;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public class NavigationDeviceActionView : Frame
    {
        public static readonly BindableProperty ActionProperty = BindableProperty.Create(nameof(Action), typeof(NavigationDeviceAction), typeof(NavigationDeviceActionView), NavigationDeviceAction.None, propertyChanged: OnActionChanged);
        public static readonly BindableProperty ActionKeyProperty = BindableProperty.Create(nameof(ActionKey), typeof(string), typeof(NavigationDeviceActionView));
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(NavigationDeviceActionView), false, propertyChanged: OnIsSelectedChanged);

        private readonly Label _actionLabel;

        public NavigationDeviceActionView()
        {
            HasShadow = false;
            CornerRadius = 8;
            Padding = new Thickness(16, 8);
            Margin = new Thickness(4);
            WidthRequest = 120;
            SetDynamicResource(BackgroundColorProperty, "CardItemColor");
            SetDynamicResource(BorderColorProperty, "SeparatorColor");

            _actionLabel = new Label { FontFamily = "BoldFont", FontSize = 16, HorizontalTextAlignment = TextAlignment.Center };
            _actionLabel.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");

            var keyLabel = new Label { FontFamily = "RegularFont", FontSize = 14, HorizontalTextAlignment = TextAlignment.Center };
            keyLabel.SetDynamicResource(Label.TextColorProperty, "LabelText2Color");
            keyLabel.SetBinding(Label.TextProperty, new Binding(nameof(ActionKey), source: this));

            Content = new StackLayout { Spacing = 4, Children = { _actionLabel, keyLabel } };
        }

        public NavigationDeviceAction Action
        {
            get => (NavigationDeviceAction)GetValue(ActionProperty);
            set => SetValue(ActionProperty, value);
        }

        public string ActionKey
        {
            get => (string)GetValue(ActionKeyProperty);
            set => SetValue(ActionKeyProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        private static void OnActionChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var action = (NavigationDeviceAction)newValue;
            ((NavigationDeviceActionView)bindable)._actionLabel.Text =
                action == NavigationDeviceAction.PagePrevious || action == NavigationDeviceAction.SongPrevious
                    ? AppResources.PreviousText
                    : AppResources.NextText;
        }

        private static void OnIsSelectedChanged(BindableObject bindable, object oldValue, object newValue) =>
            ((NavigationDeviceActionView)bindable).SetDynamicResource(BorderColorProperty, (bool)newValue ? "AccentColor" : "SeparatorColor");
    }
}
