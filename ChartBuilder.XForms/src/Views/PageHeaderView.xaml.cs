/*
 * Header bar for Xamarin.Forms pages, with a title, a back button, a close button and a divider.
 * Each CLR property wraps a BindableProperty and raises change notification only when the value
 * actually differs. On its first usable layout pass the view pads the title on the narrower side,
 * so it stays centred between the left and right elements. A back tap runs BackCommand when one is
 * set, and otherwise uses the binding context's navigate-back command.
 */
using System;
using System.Windows.Input;
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Views
{
    public partial class PageHeaderView
    {
        public static BindableProperty TitleTextProperty = BindableProperty.Create("TitleText", typeof(string),
            typeof(PageHeaderView),
            string.Empty, BindingMode.OneWay);

        public enum HeaderButtonType
        {
            Icon,
            Text,
        }

        /// <summary>
        /// Changes made straight through the bindable property, such as from XAML or a binding,
        /// skip the CLR setter, so OnButtonTypeChanged is what keeps ShowIcons notified in that
        /// path.
        /// </summary>
        public static BindableProperty ButtonTypeProperty = BindableProperty.Create(
            nameof(ButtonType),
            typeof(HeaderButtonType),
            typeof(PageHeaderView),
            HeaderButtonType.Icon,
            BindingMode.OneTime,
            propertyChanged: OnButtonTypeChanged);

        public static BindableProperty CloseCommandProperty = BindableProperty.Create(
            nameof(CloseCommand),
            typeof(ICommand),
            typeof(PageHeaderView),
            null,
            BindingMode.OneTime);

        public static BindableProperty BackCommandProperty = BindableProperty.Create(
            nameof(BackCommand),
            typeof(ICommand),
            typeof(PageHeaderView),
            null,
            BindingMode.OneTime);

        public static BindableProperty ShowBackButtonProperty = BindableProperty.Create(
            nameof(ShowBackButton),
            typeof(bool),
            typeof(PageHeaderView),
            true,
            BindingMode.OneWay);

        public static BindableProperty ShowCloseButtonProperty = BindableProperty.Create(
            nameof(ShowCloseButton),
            typeof(bool),
            typeof(PageHeaderView),
            false,
            BindingMode.OneWay);

        public static BindableProperty ShowDividerProperty = BindableProperty.Create(
            nameof(ShowDivider),
            typeof(bool),
            typeof(PageHeaderView),
            false,
            BindingMode.OneTime);

        /// <summary>
        /// Once this is true it stays true, so the title margin is worked out at most once per view
        /// instance, and later size changes of the side elements do not rebalance it.
        /// </summary>
        private bool _titleMarginSetValue;

        private bool _titleMarginSet
        {
            get => _titleMarginSetValue;
            set
            {
                if (_titleMarginSetValue != value)
                {
                    _titleMarginSetValue = value;
                    OnPropertyChanged();
                }
            }
        }

        public PageHeaderView()
        {
            InitializeComponent();
        }

        public string TitleText
        {
            get => (string) GetValue(TitleTextProperty);
            set
            {
                // Ordinal comparison: setting the same text again skips both SetValue and the
                // notification.
                if (!string.Equals(TitleText, value, StringComparison.Ordinal))
                {
                    SetValue(TitleTextProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        public HeaderButtonType ButtonType
        {
            get => (HeaderButtonType) GetValue(ButtonTypeProperty);
            set
            {
                if (ButtonType != value)
                {
                    SetValue(ButtonTypeProperty, value);
                    // ShowIcons is derived from ButtonType and has no backing field, so it must be
                    // re-notified whenever ButtonType changes.
                    OnPropertyChanged(nameof(ShowIcons));
                    OnPropertyChanged();
                }
            }
        }

        public ICommand CloseCommand
        {
            get => (ICommand) GetValue(CloseCommandProperty);
            set
            {
                if (!Equals(CloseCommand, value))
                {
                    SetValue(CloseCommandProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        public ICommand BackCommand
        {
            get => (ICommand) GetValue(BackCommandProperty);
            set
            {
                if (!Equals(BackCommand, value))
                {
                    SetValue(BackCommandProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        public bool ShowBackButton
        {
            get => (bool) GetValue(ShowBackButtonProperty);
            set
            {
                if (ShowBackButton != value)
                {
                    SetValue(ShowBackButtonProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        public bool ShowCloseButton
        {
            get => (bool) GetValue(ShowCloseButtonProperty);
            set
            {
                if (ShowCloseButton != value)
                {
                    SetValue(ShowCloseButtonProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        public bool ShowDivider
        {
            get => (bool) GetValue(ShowDividerProperty);
            set
            {
                if (ShowDivider != value)
                {
                    SetValue(ShowDividerProperty, value);
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// True only for Icon; Text gives false.
        /// </summary>
        public bool ShowIcons => ButtonType == HeaderButtonType.Icon;

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Xamarin reports a Width of -1 until an element has been laid out, so -1 means "not
            // measured yet".
            var left = _left.Width;
            var right = _right.Width;
            // Runs once either side has a real width. Setting the flag before comparing also marks
            // equal widths as done, and in that case the margin is left untouched.
            if ((left > -1 || right > -1) && !_titleMarginSet)
            {
                _titleMarginSet = true;
                if (left > right)
                {
                    // The wider left side is balanced by a right margin. For example, left 60 and
                    // right 20 give a margin of 40. If right is still -1, Math.Max turns it into
                    // 0, so the margin is 60.
                    var marginValue = left - Math.Max(right, 0);
                    _title.Margin = new Thickness(0, 0, marginValue, 0);
                }
                else if (right > left)
                {
                    // Mirror case: right 50 and left 10 give a left margin of 40.
                    var marginValue = right - Math.Max(left, 0);
                    _title.Margin = new Thickness(marginValue, 0, 0, 0);
                }
            }
        }

        /// <summary>
        /// Static callback given to ButtonTypeProperty; it casts the sender back to this view to
        /// raise ShowIcons.
        /// </summary>
        private static void OnButtonTypeChanged(BindableObject bindable,
            object oldValue,
            object newValue)
        {
            ((PageHeaderView) bindable).OnPropertyChanged(nameof(ShowIcons));
        }

        private void Back_Tapped(object sender, EventArgs e)
        {
            // An explicit BackCommand takes priority. When it is null and the binding context is
            // not a FormsViewModel, the tap does nothing.
            if (BackCommand != null)
            {
                BackCommand.Execute(null);
            }
            else if (BindingContext is FormsViewModel viewModel)
            {
                viewModel.NavigateBackCommand.Execute(null);
            }
        }
    }
}
