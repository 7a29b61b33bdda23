// Stand-in for PanCardView: the view shows the selected item of ItemsSource through ItemTemplate, filling the layout, and tells ItemAppearedCommand each time SelectedIndex brings another item (new items shown at the same index are not told); swiping is the platform's work, so SelectedIndex moves it.
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using PanCardView.EventArgs;
using Xamarin.Forms;

namespace PanCardView
{
    public class CardsView : AbsoluteLayout
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CardsView),
                propertyChanged: (b, o, n) => ((CardsView)b).OnItemsSourceChanged(o as INotifyCollectionChanged, n as INotifyCollectionChanged));

        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CardsView), propertyChanged: (b, o, n) => ((CardsView)b).ShowSelectedItem(true));

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(CardsView), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CardsView)b).ShowSelectedItem(false, true));

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CardsView), defaultBindingMode: BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((CardsView)b).OnSelectedItemChanged(n));

        public static readonly BindableProperty ItemAppearedCommandProperty =
            BindableProperty.Create(nameof(ItemAppearedCommand), typeof(ICommand), typeof(CardsView));

        public static readonly BindableProperty IsCyclicalProperty =
            BindableProperty.Create(nameof(IsCyclical), typeof(bool), typeof(CardsView), false);

        public static readonly BindableProperty IsVerticalSwipeEnabledProperty =
            BindableProperty.Create(nameof(IsVerticalSwipeEnabled), typeof(bool), typeof(CardsView), true);

        public static readonly BindableProperty IsAutoNavigatingAnimationEnabledProperty =
            BindableProperty.Create(nameof(IsAutoNavigatingAnimationEnabled), typeof(bool), typeof(CardsView), true);

        public static readonly BindableProperty IsUserInteractionEnabledProperty =
            BindableProperty.Create(nameof(IsUserInteractionEnabled), typeof(bool), typeof(CardsView), true);

        public static readonly BindableProperty IsPanInteractionEnabledProperty =
            BindableProperty.Create(nameof(IsPanInteractionEnabled), typeof(bool), typeof(CardsView), true);

        public static readonly BindableProperty IsNextItemPanInteractionEnabledProperty =
            BindableProperty.Create(nameof(IsNextItemPanInteractionEnabled), typeof(bool), typeof(CardsView), true);

        public static readonly BindableProperty IsPrevItemPanInteractionEnabledProperty =
            BindableProperty.Create(nameof(IsPrevItemPanInteractionEnabled), typeof(bool), typeof(CardsView), true);

        object _shownItem;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        /// <summary>
        /// Executed with an ItemAppearedEventArgs whenever another item is shown.
        /// </summary>
        public ICommand ItemAppearedCommand
        {
            get => (ICommand)GetValue(ItemAppearedCommandProperty);
            set => SetValue(ItemAppearedCommandProperty, value);
        }

        public bool IsCyclical
        {
            get => (bool)GetValue(IsCyclicalProperty);
            set => SetValue(IsCyclicalProperty, value);
        }

        public bool IsVerticalSwipeEnabled
        {
            get => (bool)GetValue(IsVerticalSwipeEnabledProperty);
            set => SetValue(IsVerticalSwipeEnabledProperty, value);
        }

        public bool IsAutoNavigatingAnimationEnabled
        {
            get => (bool)GetValue(IsAutoNavigatingAnimationEnabledProperty);
            set => SetValue(IsAutoNavigatingAnimationEnabledProperty, value);
        }

        public bool IsUserInteractionEnabled
        {
            get => (bool)GetValue(IsUserInteractionEnabledProperty);
            set => SetValue(IsUserInteractionEnabledProperty, value);
        }

        public bool IsPanInteractionEnabled
        {
            get => (bool)GetValue(IsPanInteractionEnabledProperty);
            set => SetValue(IsPanInteractionEnabledProperty, value);
        }

        public bool IsNextItemPanInteractionEnabled
        {
            get => (bool)GetValue(IsNextItemPanInteractionEnabledProperty);
            set => SetValue(IsNextItemPanInteractionEnabledProperty, value);
        }

        public bool IsPrevItemPanInteractionEnabled
        {
            get => (bool)GetValue(IsPrevItemPanInteractionEnabledProperty);
            set => SetValue(IsPrevItemPanInteractionEnabledProperty, value);
        }

        void OnItemsSourceChanged(INotifyCollectionChanged oldItems, INotifyCollectionChanged newItems)
        {
            if (oldItems != null)
                oldItems.CollectionChanged -= OnItemsChanged;
            if (newItems != null)
                newItems.CollectionChanged += OnItemsChanged;
            ShowSelectedItem(false);
        }

        void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e) => ShowSelectedItem(false);

        void OnSelectedItemChanged(object item)
        {
            var index = ItemsSource?.Cast<object>().ToList().IndexOf(item) ?? -1;
            if (index >= 0)
                SelectedIndex = index;
        }

        /// <summary>
        /// Builds the view of the item at SelectedIndex unless that item is shown already (or rebuild is set);
        /// an index outside the items leaves the view empty.
        /// </summary>
        void ShowSelectedItem(bool rebuild, bool selected = false)
        {
            var items = ItemsSource?.Cast<object>().ToList();
            var index = SelectedIndex;
            var item = items != null && index >= 0 && index < items.Count ? items[index] : null;
            if (!rebuild && Children.Count > 0 && Equals(item, _shownItem))
                return;

            _shownItem = item;
            Children.Clear();
            SelectedItem = item;
            if (item == null)
                return;

            var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
            if (template?.CreateContent() is View view)
            {
                view.BindingContext = item;
                Children.Add(view, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            }

            var args = new ItemAppearedEventArgs(index, item);
            if (selected && (ItemAppearedCommand?.CanExecute(args) ?? false))
                ItemAppearedCommand.Execute(args);
        }
    }

    public class CarouselView : CardsView
    {
    }
}

namespace PanCardView.EventArgs
{
    public class ItemAppearedEventArgs : System.EventArgs
    {
        public ItemAppearedEventArgs(int index, object item)
        {
            Index = index;
            Item = item;
        }

        public int Index { get; }
        public object Item { get; }
    }
}

namespace PanCardView.Extensions
{
    // The app imports this namespace and calls nothing in it.
    static class Placeholder
    {
    }
}
