/*
 * A drop-down control built on a Grid: tapping the button or the background flips IsOpen, and the
 * IsOpen change callback sizes the options area and scrolls both an enclosing ScrollView and the
 * menu so the current choice is visible. Item taps reach the control through a
 * DropDownTemplateSelector whose Tapped delegate points at ItemTapped, set both by the default
 * value creator and whenever a new selector is assigned. ItemTapped stores SelectedItem, syncs
 * IsSelected across ItemsSource, then closes the menu. OptionsGridHeight is plain state with
 * change notification rather than a bindable property.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ChartBuilder.XForms.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DropDown : Grid
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(
            "ItemsSource", typeof(IEnumerable<ISelectableOption>), typeof(DropDown), null, BindingMode.OneWay);

        public IEnumerable<ISelectableOption> ItemsSource
        {
            get => (IEnumerable<ISelectableOption>)GetValue(ItemsSourceProperty);
            set
            {
                // Equal values return early, so neither SetValue nor the extra PropertyChanged
                // notification runs.
                if (Equals(ItemsSource, value))
                {
                    return;
                }

                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// TwoWay, so a choice made in the menu flows back to the bound source.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create("SelectedItem", typeof(ISelectableOption), typeof(DropDown), null, BindingMode.TwoWay);

        public ISelectableOption SelectedItem
        {
            get => (ISelectableOption)GetValue(SelectedItemProperty);
            set
            {
                if (Equals(SelectedItem, value))
                {
                    return;
                }

                SetValue(SelectedItemProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The default value creator gives each instance its own selector already wired to
        /// ItemTapped, and the changed callback rewires taps when a different selector is assigned.
        /// </summary>
        public static readonly BindableProperty TemplateSelectorProperty = BindableProperty.Create(
            nameof(TemplateSelector), typeof(DataTemplateSelector), typeof(DropDown), null, BindingMode.OneWay,
            propertyChanged: OnTemplateSelectorChanged,
            defaultValueCreator: TemplateSelectorDefaultValueCreator);

        public DataTemplateSelector TemplateSelector
        {
            get => (DataTemplateSelector)GetValue(TemplateSelectorProperty);
            set
            {
                if (Equals(TemplateSelector, value))
                {
                    return;
                }

                SetValue(TemplateSelectorProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Every change, from the setter or a binding, goes through OnIsOpenChanged, which resizes
        /// and scrolls the menu.
        /// </summary>
        public static readonly BindableProperty IsOpenProperty = BindableProperty.Create(
            nameof(IsOpen), typeof(bool), typeof(DropDown), null, BindingMode.OneWay, propertyChanged: OnIsOpenChanged);

        public bool IsOpen
        {
            get => (bool)GetValue(IsOpenProperty);
            set
            {
                if (IsOpen == value)
                {
                    return;
                }

                SetValue(IsOpenProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            nameof(FontSize), typeof(double), typeof(DropDown), 16d);

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create(
            nameof(Placeholder), typeof(string), typeof(DropDown));

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        /// <summary>
        /// Starts at zero, so the options area is collapsed until the menu first opens.
        /// </summary>
        GridLength _optionsGridHeight = 0;
        public GridLength OptionsGridHeight
        {
            get => _optionsGridHeight;
            set
            {
                if (value.Equals(_optionsGridHeight))
                {
                    return;
                }

                _optionsGridHeight = value;
                OnPropertyChanged();
            }
        }

        public DropDown()
        {
            InitializeComponent();
        }

        void Background_Tapped(object sender, EventArgs e)
        {
            ToggleDropDown();
        }

        void ButtonView_Tapped(object sender, EventArgs e)
        {
            ToggleDropDown();
        }

        void ItemTapped(object sender)
        {
            var option = ((BindableObject)sender).BindingContext as ISelectableOption;

            // Taps on children without an option context, or on disabled or non-selectable
            // options, are ignored and the menu stays open.
            if (option == null || !option.IsEnabled || !option.IsSelectable)
            {
                return;
            }

            SelectedItem = option;

            // IsSelected is recomputed for every option by reference comparison, so only the
            // tapped option ends up true.
            foreach (var item in ItemsSource)
            {
                item.IsSelected = SelectedItem == item;
            }

            ToggleDropDown();
        }

        void ToggleDropDown()
        {
            IsOpen = !IsOpen;

            // A layout pass is forced on _dropDown only when opening on Android; closing and other
            // platforms rely on normal layout.
            if (DeviceInfo.Platform == DevicePlatform.Android && IsOpen)
            {
                _dropDown.ForceLayout();
            }
        }

        /// <summary>
        /// Property-changed callbacks return void, so the async work is started here and not
        /// awaited by the bindable-property system.
        /// </summary>
        static async void OnIsOpenChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is DropDown dropDown)
            {
                await dropDown.OnIsOpenChangedAsync();
            }
        }

        static void OnTemplateSelectorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            DropDown dropDown;
            DropDownTemplateSelector newSelector;

            if ((dropDown = bindable as DropDown) != null &&
                (newSelector = newValue as DropDownTemplateSelector) != null)
            {
                // Taps are routed only when the new value is a DropDownTemplateSelector; the old
                // selector's Tapped is then cleared so it stops calling this control.
                newSelector.Tapped = dropDown.ItemTapped;

                if (oldValue is DropDownTemplateSelector oldSelector)
                {
                    oldSelector.Tapped = null;
                }
            }
        }

        static object TemplateSelectorDefaultValueCreator(BindableObject bindable) =>
            new DropDownTemplateSelector()
            {
                Tapped = ((DropDown)bindable).ItemTapped,
            };

        async Task OnIsOpenChangedAsync()
        {
            if (IsOpen)
            {
                var items = ItemsSource;

                if (items is ICollection collection)
                {
                    // Shows at most five rows of 55 units: 3 items give 165, 8 items give 5 × 55 =
                    // 275.
                    OptionsGridHeight = Math.Min(collection.Count, 5) * 55;
                }
                else
                {
                    // Sources without a count, such as a lazy query, let the options area take the
                    // remaining space instead.
                    OptionsGridHeight = GridLength.Star;
                }

                // Both scrolls run concurrently; the method finishes when both have completed.
                await Task.WhenAll(ScrollMenuToVisibleAsync(), ScrollToSelectedItem());
            }
            else
            {
                // Closing collapses the options area back to zero height.
                OptionsGridHeight = 0;
            }
        }

        async Task ScrollMenuToVisibleAsync()
        {
            Element parent = Parent;

            // The first ScrollView found walking up is used; if there is none, no outer scrolling
            // happens.
            while (parent != null && !(parent is ScrollView))
            {
                // Traverse up the tree until we find the scrollview (assumes only one scrollview in the hierarchy)
                parent = parent.Parent;
            }

            var scrollView = parent as ScrollView;

            if (scrollView != null)
            {
                // Give the dropdown menu a chance to open
                await Task.Delay(50);
                // Scrolls the outer view so _content, the opened menu, comes into view.
                await scrollView.ScrollToAsync(_content, ScrollToPosition.MakeVisible, true);
            }
        }

        async Task ScrollToSelectedItem()
        {
            // Matches the menu child whose BindingContext is the same reference as SelectedItem;
            // SingleOrDefault throws if more than one child shares it.
            var selectedItem = _menu.Children.SingleOrDefault(v => v.BindingContext == SelectedItem);

            if (selectedItem != null)
            {
                await _menuContainer.ScrollToAsync(selectedItem, ScrollToPosition.Center, true);
            }
        }
    }
}
