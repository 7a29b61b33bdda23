/*
 * Shows the ItemsSource options as a row of pills and keeps each option's IsSelected flag in step
 * with one integer, SelectedIndex. A tap finds the tapped pill's option and writes its position in
 * ItemsSource to SelectedIndex. The property-changed callback then marks only the option at that
 * position as selected, and the XAML data triggers restyle each frame and label from IsSelected.
 * Because SelectedIndex binds two ways, the same callback also runs when a bound source changes
 * it.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public partial class SegmentedOptionsView : ContentView
    {
        /// <summary>
        /// Backing field for SelectedIndex property.
        /// </summary>
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SegmentedOptionsView), 
                null, BindingMode.TwoWay, propertyChanged: OnSelectedIndexChanged);

        /// <summary>
        /// Backing field for EnableScroll property.
        /// </summary>
        public static readonly BindableProperty EnableScrollProperty = 
            BindableProperty.Create(nameof(EnableScroll), typeof(bool), typeof(SegmentedOptionsView), 
                true, BindingMode.OneWay);

        /// <summary>
        /// Backing field for ItemsSource property.
        /// </summary>
        public static readonly BindableProperty ItemsSourceProperty = 
            BindableProperty.Create(nameof(ItemsSource), typeof(IList<ISelectableOption>), typeof(SegmentedOptionsView), 
                new List<ISelectableOption>(), BindingMode.OneWay);

        /// <summary>
        /// Backing field for SegmentedPadding property.
        /// </summary>
        public static readonly BindableProperty SegmentedPaddingProperty = 
            BindableProperty.Create(nameof(SegmentedPadding), typeof(double), typeof(SegmentedOptionsView), 
                default(double), BindingMode.OneWay);

        /// <summary>
        /// Gets or sets the current selected index of this SegmentedOptionsView.
        /// </summary>
        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set
            {
                // This guard only covers code that goes through this setter; bindings write
                // through SetValue and reach OnSelectedIndexChanged without passing here.
                if (SelectedIndex == value)
                    return;

                SetValue(SelectedIndexProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets whether the user should be able to scroll the content.
        /// </summary>
        public bool EnableScroll
        {
            get { return (bool)GetValue(EnableScrollProperty); }
            set
            {
                if (EnableScroll == value)
                    return;

                SetValue(EnableScrollProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the items to display.
        /// </summary>
        public IList<ISelectableOption> ItemsSource
        {
            get { return (IList<ISelectableOption>)GetValue(ItemsSourceProperty); }
            set
            {
                if (Equals(ItemsSource, value))
                    return;

                SetValue(ItemsSourceProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the padding of the Segmented.
        /// </summary>
        public double SegmentedPadding
        {
            get { return (double)GetValue(SegmentedPaddingProperty); }
            set
            {
                if (SegmentedPadding == value)
                    return;

                SetValue(SegmentedPaddingProperty, value);
                OnPropertyChanged();
            }
        }

        public SegmentedOptionsView()
        {
            InitializeComponent();
            // Only iOS with major version 9 gets the fixed height of 70; every other platform and
            // version keeps the height that layout gives it.
            if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Version.Major == 9)
            {
                HeightRequest = 70;
            }
        }

        /// <summary>
        /// Triggered when our options view has been tapped.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">Special event arguments.</param>
        private void OptionView_Tapped(object sender, EventArgs e)
        {
            // The tapped Grid's BindingContext is the item that the bindable layout created it
            // for, so its position in ItemsSource is the pill's position in the row.
            ISelectableOption option = ((View)sender).BindingContext as ISelectableOption;
            SelectedIndex = ItemsSource.IndexOf(option);
        }

        /// <summary>
        /// Only a change of SelectedIndex refreshes the flags, so replacing ItemsSource leaves the
        /// new items with whatever IsSelected values they already carry.
        /// </summary>
        private static void OnSelectedIndexChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // The update is queued to the main thread, so the flags change after the property has
            // changed, and ItemsSource is read when the queued work runs.
            Device.BeginInvokeOnMainThread(() =>
            {
                SegmentedOptionsView segmentedOptionsView = (SegmentedOptionsView)bindable;
                int newSelectedIndex = (int)newValue;

                // For example, with options A, B and C and a new index of 1, only B gets
                // IsSelected true, while -1 or an index past the end leaves all three false.
                // IndexOf returns the first match, so an option listed twice gets the same flag at
                // both places.
                foreach (ISelectableOption option in segmentedOptionsView.ItemsSource)
                {
                    option.IsSelected = segmentedOptionsView.ItemsSource.IndexOf(option) == newSelectedIndex;
                }
            });
        }
    }
}
