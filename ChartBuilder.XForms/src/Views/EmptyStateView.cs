/*
 * What a list shows when it has nothing to show: an image, a title, a detail text and an optional
 * button. Offline, the detail text is OfflineText and title and button are hidden. The state is
 * read again whenever the view is shown or one of its texts or its command changes.
 */
using System.Windows.Input;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using App = ChartBuilder.Core.App;

namespace ChartBuilder.XForms.Views
{
    public class EmptyStateView : ContentView
    {
        public static readonly BindableProperty EmptyTitleTextProperty = BindableProperty.Create(nameof(EmptyTitleText), typeof(string), typeof(EmptyStateView), propertyChanged: OnStateChanged);
        public static readonly BindableProperty EmptyTextProperty = BindableProperty.Create(nameof(EmptyText), typeof(string), typeof(EmptyStateView), propertyChanged: OnStateChanged);
        public static readonly BindableProperty OfflineTextProperty = BindableProperty.Create(nameof(OfflineText), typeof(string), typeof(EmptyStateView), propertyChanged: OnStateChanged);
        public static readonly BindableProperty CommandTextProperty = BindableProperty.Create(nameof(CommandText), typeof(string), typeof(EmptyStateView), propertyChanged: OnStateChanged);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EmptyStateView), propertyChanged: OnStateChanged);
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(EmptyStateView));

        private readonly Label _titleLabel;
        private readonly Label _textLabel;
        private readonly Button _button;

        public EmptyStateView()
        {
            var image = new SvgCachedImage { HeightRequest = 150, WidthRequest = 200, HorizontalOptions = LayoutOptions.Center };
            image.SetBinding(SvgCachedImage.SourceProperty, new Binding(nameof(ImageSource), source: this));

            _titleLabel = new Label { FontFamily = "BoldFont", FontSize = 18, HorizontalTextAlignment = TextAlignment.Center };
            _titleLabel.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");

            _textLabel = new Label { FontFamily = "RegularFont", FontSize = 16, HorizontalTextAlignment = TextAlignment.Center };
            _textLabel.SetDynamicResource(Label.TextColorProperty, "LabelText2Color");

            _button = new Button { HorizontalOptions = LayoutOptions.Center };
            _button.SetDynamicResource(StyleProperty, "PillButtonStyle");
            _button.SetBinding(Button.TextProperty, new Binding(nameof(CommandText), source: this));
            _button.SetBinding(Button.CommandProperty, new Binding(nameof(Command), source: this));

            Content = new StackLayout
            {
                Spacing = 12,
                VerticalOptions = LayoutOptions.Center,
                Children = { image, _titleLabel, _textLabel, _button }
            };
            UpdateState();
        }

        public string EmptyTitleText
        {
            get => (string)GetValue(EmptyTitleTextProperty);
            set => SetValue(EmptyTitleTextProperty, value);
        }

        public string EmptyText
        {
            get => (string)GetValue(EmptyTextProperty);
            set => SetValue(EmptyTextProperty, value);
        }

        public string OfflineText
        {
            get => (string)GetValue(OfflineTextProperty);
            set => SetValue(OfflineTextProperty, value);
        }

        public string CommandText
        {
            get => (string)GetValue(CommandTextProperty);
            set => SetValue(CommandTextProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsVisibleProperty.PropertyName && IsVisible)
                UpdateState();
        }

        private static void OnStateChanged(BindableObject bindable, object oldValue, object newValue) => ((EmptyStateView)bindable).UpdateState();

        private void UpdateState()
        {
            if (_button == null) return;

            var isOffline = !App.Connectivity.IsConnected;
            _titleLabel.Text = EmptyTitleText;
            _titleLabel.IsVisible = !isOffline && !string.IsNullOrEmpty(EmptyTitleText);
            _textLabel.Text = isOffline ? OfflineText : EmptyText;
            _textLabel.IsVisible = !string.IsNullOrEmpty(_textLabel.Text);
            _button.IsVisible = !isOffline && Command != null && !string.IsNullOrEmpty(CommandText);
        }
    }
}
