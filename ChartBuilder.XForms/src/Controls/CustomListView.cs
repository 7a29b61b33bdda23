/*
 * A list view with a bindable scroll switch, on by default, and two plain properties that record
 * the first visible row and whether it is fully shown. Both constructors only pass through to the
 * base list view. The values are stored and announced; nothing in this class acts on them.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class CustomListView : ListView
    {
        public static readonly BindableProperty IsScrollEnabledProperty =
            BindableProperty.Create(nameof(IsScrollEnabled), typeof(bool), typeof(CustomListView), true, BindingMode.TwoWay, null, null);

        public CustomListView()
        {
        }

        /// <summary>
        /// Forwards the caching strategy to the base ListView, which takes it only at construction.
        /// </summary>
        public CustomListView(ListViewCachingStrategy cachingStrategy) : base(cachingStrategy)
        {
        }

        public bool IsScrollEnabled
        {
            get
            {
                return (bool)GetValue(IsScrollEnabledProperty);
            }
            set
            {
                if (IsScrollEnabled == value)
                {
                    return;
                }

                SetValue(IsScrollEnabledProperty, value);
                OnPropertyChanged(nameof(IsScrollEnabled));
            }
        }

        /// <summary>
        /// A plain backing field, so FirstVisibleIndex cannot be a binding target; it starts at 0.
        /// </summary>
        private int firstVisibleIndex;

        public int FirstVisibleIndex
        {
            get
            {
                return firstVisibleIndex;
            }
            set
            {
                // An unchanged index returns early without raising a notification.
                if (firstVisibleIndex == value)
                {
                    return;
                }

                firstVisibleIndex = value;
                OnPropertyChanged(nameof(FirstVisibleIndex));
            }
        }

        private bool firstVisibleIndexCompletelyVisible;

        public bool FirstVisibleIndexCompletelyVisible
        {
            get
            {
                return firstVisibleIndexCompletelyVisible;
            }
            set
            {
                if (firstVisibleIndexCompletelyVisible == value)
                {
                    return;
                }

                firstVisibleIndexCompletelyVisible = value;
                OnPropertyChanged(nameof(FirstVisibleIndexCompletelyVisible));
            }
        }
    }
}
