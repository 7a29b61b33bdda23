/*
 * The streaming switch of a setlist for an organization with a church streaming licence. Once the
 * setlist's date is past the reporting threshold the switch is locked and a message says why.
 */
using ChartBuilder.Core.Resources;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Pages
{
    public class CSLTogglesControl : ContentView
    {
        public static readonly BindableProperty ReportingThresholdExceededProperty = BindableProperty.Create(nameof(ReportingThresholdExceeded), typeof(bool), typeof(CSLTogglesControl), false, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CSLTogglesControl)b)._streamedSwitch.IsEnabled = !(bool)n);
        public static readonly BindableProperty StreamedProperty = BindableProperty.Create(nameof(Streamed), typeof(bool), typeof(CSLTogglesControl), false, BindingMode.TwoWay);

        private readonly Switch _streamedSwitch;

        public CSLTogglesControl()
        {
            var label = new Label { Text = AppResources.StreamingOnlineText, FontSize = 16, VerticalOptions = LayoutOptions.Center };
            _streamedSwitch = new Switch { HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.Center };
            _streamedSwitch.SetBinding(Switch.IsToggledProperty, new Binding(nameof(Streamed), BindingMode.TwoWay, source: this));

            var row = new Grid { ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition { Width = GridLength.Auto } } };
            row.Children.Add(label);
            row.Children.Add(_streamedSwitch, 1, 0);

            var message = new Label { Text = AppResources.ReportingThresholdExceededMessageText, FontSize = 12 };
            message.SetDynamicResource(Label.TextColorProperty, "LabelText2Color");
            message.SetBinding(IsVisibleProperty, new Binding(nameof(ReportingThresholdExceeded), source: this));

            Content = new StackLayout { Children = { row, message } };
        }

        public bool ReportingThresholdExceeded
        {
            get => (bool)GetValue(ReportingThresholdExceededProperty);
            set => SetValue(ReportingThresholdExceededProperty, value);
        }

        public bool Streamed
        {
            get => (bool)GetValue(StreamedProperty);
            set => SetValue(StreamedProperty, value);
        }
    }
}
