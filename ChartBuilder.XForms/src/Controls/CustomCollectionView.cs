/*
 * Adds two bindable switches to the collection view, one for scrolling and one for item tracking,
 * both on by default. Two plain-field properties record the first visible item's index and whether
 * that item is fully shown. Nothing in this class reads any of these values; they are only stored
 * and announced through property-change notifications.
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class CustomCollectionView : CollectionView
    {
        /// <summary>
        /// Defaults to true and has no change callback, so setting it only stores the value and
        /// notifies.
        /// </summary>
        public static readonly BindableProperty IsScrollEnabledProperty =
            BindableProperty.Create(nameof(IsScrollEnabled), typeof(bool), typeof(CustomCollectionView), true, BindingMode.TwoWay, null, null);

        public static readonly BindableProperty IsItemTrackingEnabledProperty =
            BindableProperty.Create(nameof(IsItemTrackingEnabled), typeof(bool), typeof(CustomCollectionView), true, BindingMode.TwoWay, null, null);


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

        public bool IsItemTrackingEnabled
        {
            get
            {
                return (bool)GetValue(IsItemTrackingEnabledProperty);
            }
            set
            {
                if (IsItemTrackingEnabled == value)
                {
                    return;
                }

                SetValue(IsItemTrackingEnabledProperty, value);
                OnPropertyChanged(nameof(IsItemTrackingEnabled));
            }
        }

        /// <summary>
        /// A plain backing field rather than a bindable property, so FirstVisibleIndex cannot be a
        /// binding target; it starts at 0.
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
                // Equal values return early, so observers hear only of real changes.
                if (firstVisibleIndex == value)
                {
                    return;
                }

                firstVisibleIndex = value;
                OnPropertyChanged(nameof(FirstVisibleIndex));
            }
        }

        /// <summary>
        /// Starts false until something sets it.
        /// </summary>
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
