// Stand-in for Sharpnado.Tabs: TabHostView lays its tabs out in a row and selects the one tapped; ViewSwitcher shows only the child at SelectedIndex.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using Xamarin.Forms;

[assembly: XmlnsDefinition("http://sharpnado.com", "Sharpnado.Tabs")]

namespace Sharpnado.Tabs
{
    public static class Initializer
    {
        public static void Initialize(bool loggerEnable, bool debugLogEnable)
        {
            if (loggerEnable)
                Trace.WriteLine("Sharpnado.Tabs: initialized");
        }
    }

    public class TabHostView : Grid
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabHostView), -1, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((TabHostView)b).UpdateSelection());

        public TabHostView()
        {
            ColumnSpacing = 0;
            Tabs.CollectionChanged += OnTabsChanged;
        }

        public ObservableCollection<TabItem> Tabs { get; } = new ObservableCollection<TabItem>();

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        void OnTabsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Children.Clear();
            ColumnDefinitions.Clear();
            for (var i = 0; i < Tabs.Count; i++)
            {
                var tab = Tabs[i];
                if (tab.GestureRecognizers.Count == 0)
                {
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += (s, a) => SelectedIndex = Tabs.IndexOf(tab);
                    tab.GestureRecognizers.Add(tap);
                }
                ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                Children.Add(tab, i, 0);
            }
            UpdateSelection();
        }

        void UpdateSelection()
        {
            for (var i = 0; i < Tabs.Count; i++)
                Tabs[i].IsSelected = i == SelectedIndex;
        }
    }

    public abstract class TabItem : ContentView
    {
        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabItem), false);

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }
    }

    /// <summary>
    /// A text tab, underlined while selected.
    /// </summary>
    public class UnderlinedTabItem : TabItem
    {
        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(UnderlinedTabItem));

        public static readonly BindableProperty UnselectedLabelColorProperty =
            BindableProperty.Create(nameof(UnselectedLabelColor), typeof(Color), typeof(UnderlinedTabItem), Color.Gray);

        public static readonly BindableProperty SelectedTabColorProperty =
            BindableProperty.Create(nameof(SelectedTabColor), typeof(Color), typeof(UnderlinedTabItem), Color.Accent);

        public static readonly BindableProperty LabelSizeProperty =
            BindableProperty.Create(nameof(LabelSize), typeof(double), typeof(UnderlinedTabItem), 14d);

        public static readonly BindableProperty UnderlineHeightProperty =
            BindableProperty.Create(nameof(UnderlineHeight), typeof(double), typeof(UnderlinedTabItem), 2d);

        readonly Xamarin.Forms.Label _label = new Xamarin.Forms.Label { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
        readonly BoxView _underline = new BoxView { VerticalOptions = LayoutOptions.End };

        public UnderlinedTabItem()
        {
            Content = new Grid { Children = { _label, _underline } };
            Update();
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public Color UnselectedLabelColor
        {
            get => (Color)GetValue(UnselectedLabelColorProperty);
            set => SetValue(UnselectedLabelColorProperty, value);
        }

        public Color SelectedTabColor
        {
            get => (Color)GetValue(SelectedTabColorProperty);
            set => SetValue(SelectedTabColorProperty, value);
        }

        public double LabelSize
        {
            get => (double)GetValue(LabelSizeProperty);
            set => SetValue(LabelSizeProperty, value);
        }

        public double UnderlineHeight
        {
            get => (double)GetValue(UnderlineHeightProperty);
            set => SetValue(UnderlineHeightProperty, value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            Update();
        }

        void Update()
        {
            _label.Text = Label;
            _label.FontSize = LabelSize;
            _label.TextColor = IsSelected ? SelectedTabColor : UnselectedLabelColor;
            _underline.Color = SelectedTabColor;
            _underline.HeightRequest = UnderlineHeight;
            _underline.IsVisible = IsSelected;
        }
    }

    public class ViewSwitcher : Grid
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(ViewSwitcher), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((ViewSwitcher)b).UpdateVisibility());

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        protected override void OnChildAdded(Element child)
        {
            base.OnChildAdded(child);
            UpdateVisibility();
        }

        void UpdateVisibility()
        {
            for (var i = 0; i < Children.Count; i++)
                Children[i].IsVisible = i == SelectedIndex;
        }
    }
}
