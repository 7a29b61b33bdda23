// Stand-in for Syncfusion's SfComboBox: a ContentView showing the custom view (or the selected item); a tap on it opens the list of DataSource items built from ItemTemplate, and a tap on an item selects it.
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace Syncfusion.XForms.ComboBox
{
    public class SfComboBox : ContentView
    {
        public static readonly BindableProperty DataSourceProperty =
            BindableProperty.Create(nameof(DataSource), typeof(IEnumerable), typeof(SfComboBox), propertyChanged: (b, o, n) => ((SfComboBox)b).ShowItems());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(SfComboBox), defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfComboBox)b).OnSelectedItemChanged());

        public static readonly BindableProperty SelectedValueProperty =
            BindableProperty.Create(nameof(SelectedValue), typeof(object), typeof(SfComboBox), defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty IsDropDownOpenProperty =
            BindableProperty.Create(nameof(IsDropDownOpen), typeof(bool), typeof(SfComboBox), false, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SfComboBox)b).ShowItems());

        public static readonly BindableProperty CustomViewProperty =
            BindableProperty.Create(nameof(CustomView), typeof(View), typeof(SfComboBox), propertyChanged: (b, o, n) => ((SfComboBox)b).ShowHeader());

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfComboBox), propertyChanged: (b, o, n) => ((SfComboBox)b).ShowItems());

        public static readonly BindableProperty DropDownButtonSettingsProperty =
            BindableProperty.Create(nameof(DropDownButtonSettings), typeof(DropDownButtonSettings), typeof(SfComboBox));

        public static readonly BindableProperty DropDownBorderColorProperty =
            BindableProperty.Create(nameof(DropDownBorderColor), typeof(Color), typeof(SfComboBox), Color.Default);

        public static readonly BindableProperty DropDownCornerRadiusProperty =
            BindableProperty.Create(nameof(DropDownCornerRadius), typeof(double), typeof(SfComboBox), 0d);

        public static readonly BindableProperty DropDownItemHeightProperty =
            BindableProperty.Create(nameof(DropDownItemHeight), typeof(double), typeof(SfComboBox), 40d);

        public static readonly BindableProperty IsEditableModeProperty =
            BindableProperty.Create(nameof(IsEditableMode), typeof(bool), typeof(SfComboBox), false);

        public static readonly BindableProperty ShowBorderProperty =
            BindableProperty.Create(nameof(ShowBorder), typeof(bool), typeof(SfComboBox), true);

        readonly ContentView _header = new ContentView();
        readonly StackLayout _items = new StackLayout { Spacing = 0 };

        public SfComboBox()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (s, e) => IsDropDownOpen = !IsDropDownOpen;
            _header.GestureRecognizers.Add(tap);
            Content = new StackLayout { Spacing = 0, Children = { _header, _items } };
            ShowHeader();
        }

        public IEnumerable DataSource
        {
            get => (IEnumerable)GetValue(DataSourceProperty);
            set => SetValue(DataSourceProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// Follows SelectedItem (the item itself: no value path is set).
        /// </summary>
        public object SelectedValue
        {
            get => GetValue(SelectedValueProperty);
            set => SetValue(SelectedValueProperty, value);
        }

        public bool IsDropDownOpen
        {
            get => (bool)GetValue(IsDropDownOpenProperty);
            set => SetValue(IsDropDownOpenProperty, value);
        }

        public View CustomView
        {
            get => (View)GetValue(CustomViewProperty);
            set => SetValue(CustomViewProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public DropDownButtonSettings DropDownButtonSettings
        {
            get => (DropDownButtonSettings)GetValue(DropDownButtonSettingsProperty);
            set => SetValue(DropDownButtonSettingsProperty, value);
        }

        public Color DropDownBorderColor
        {
            get => (Color)GetValue(DropDownBorderColorProperty);
            set => SetValue(DropDownBorderColorProperty, value);
        }

        public double DropDownCornerRadius
        {
            get => (double)GetValue(DropDownCornerRadiusProperty);
            set => SetValue(DropDownCornerRadiusProperty, value);
        }

        public double DropDownItemHeight
        {
            get => (double)GetValue(DropDownItemHeightProperty);
            set => SetValue(DropDownItemHeightProperty, value);
        }

        public bool IsEditableMode
        {
            get => (bool)GetValue(IsEditableModeProperty);
            set => SetValue(IsEditableModeProperty, value);
        }

        public bool ShowBorder
        {
            get => (bool)GetValue(ShowBorderProperty);
            set => SetValue(ShowBorderProperty, value);
        }

        void OnSelectedItemChanged()
        {
            SelectedValue = SelectedItem;
            ShowHeader();
        }

        void ShowHeader()
        {
            _header.Content = CustomView ?? new Label { Text = SelectedItem?.ToString() };
        }

        void ShowItems()
        {
            _items.Children.Clear();
            if (!IsDropDownOpen || DataSource == null)
                return;

            foreach (var item in DataSource.Cast<object>())
            {
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                var view = template?.CreateContent() as View ?? new Label { Text = item?.ToString() };
                view.BindingContext = item;
                view.HeightRequest = DropDownItemHeight;
                var tap = new TapGestureRecognizer();
                tap.Tapped += (s, e) =>
                {
                    SelectedItem = item;
                    IsDropDownOpen = false;
                };
                view.GestureRecognizers.Add(tap);
                _items.Children.Add(view);
            }
        }
    }

    public class DropDownButtonSettings : BindableObject
    {
        public static readonly BindableProperty WidthProperty =
            BindableProperty.Create(nameof(Width), typeof(double), typeof(DropDownButtonSettings), 40d);

        public double Width
        {
            get => (double)GetValue(WidthProperty);
            set => SetValue(WidthProperty, value);
        }
    }
}
