/*
 * Base page that wires a view model to the Xamarin.Forms page lifecycle and keeps the page's
 * padding clear of the status bar and iOS safe areas. Appearing and disappearing mark the view
 * model active or inactive and register or unregister its events. They also queue its async
 * initialize or reset on one chain of tasks, so each step waits for the one before it. Orientation
 * is checked on appearing and on every size allocation. Navigation arguments gathered through
 * AddNavigationArg are passed to the view model's InitializeAsync.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using ChartBuilder.Core;
using Thickness = Xamarin.Forms.Thickness;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Services;
using ChartBuilder.XForms.Effects;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using DeviceOrientation = ChartBuilder.Core.Enum.DeviceOrientation;

namespace ChartBuilder.XForms.Pages
{
    public abstract class MvvmContentPage : ContentPage
    {
        private IDevice _device;
        /// <summary>
        /// Bindable flag that defaults to true.
        /// </summary>
        public static readonly BindableProperty GestureNavigationEnabledProperty = BindableProperty.Create(nameof(GestureNavigationEnabled), typeof(bool), typeof(MvvmContentPage), true);
        /// <summary>
        /// Padding captured before any status bar offset is added; SafeAreaDidChange builds on this
        /// value so repeated calls do not stack insets.
        /// </summary>
        private Thickness _originalPadding { get; set; }

        public MvvmContentPage()
        {
            AddTabBarPadding = true;
            // Must be read before the status bar offset below changes Padding.
            _originalPadding = Padding;
            StatusBarService = SimpleIoc.Default.GetInstance<IStatusBarService>();
            if (StatusBarService.StatusBarPadding > 0)
            {
                Padding = new Thickness(Padding.Left, Padding.Top + StatusBarService.StatusBarPadding, Padding.Right, Padding.Bottom);
            }

            NavigationArgs = new Dictionary<string, string>();
            _device = SimpleIoc.Default.GetInstance<IDevice>();
            // iOS 11 and later use the platform safe area; older versions fall back to the padding
            // effect, and only when AddTabBarPadding is true.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                if (DeviceInfo.Version.Major >= 11)
                {
                    On<iOS>().SetUseSafeArea(true);
                }
                else if (AddTabBarPadding)
                {
                    Effects.Add(new SafeAreaPaddingEffect());
                }
            }
        }

        protected IStatusBarService StatusBarService { get; private set; }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        protected DeviceOrientation? DeviceOrientation { get; private set; }

        public bool GestureNavigationEnabled
        {
            get => (bool)GetValue(GestureNavigationEnabledProperty);
            set
            {
                if (GestureNavigationEnabled == value) return; 
                SetValue(GestureNavigationEnabledProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The root page counts as one entry, so back navigation needs at least two.
        /// </summary>
        public bool CanNavigateBack => Navigation.NavigationStack.Count > 1;

        public bool CanClose => Navigation.ModalStack.Count > 0;

        public virtual bool AddTabBarPadding { get; }

        private IViewModel _viewModel;

        /// <summary>
        /// Tail of the chain of lifecycle work; starting it completed lets the first queued step
        /// run at once.
        /// </summary>
        private Task _lifecycleTask = Task.CompletedTask;

        public IViewModel ViewModel 
        { 
            get => _viewModel; 
            protected set
            {
                if (Equals(_viewModel, value)) return;
                _viewModel = value;
                OnPropertyChanged();
                BindingContext = _viewModel;
            }
        }

        public void OnAppearingAfterModalPop()
        {
            OnAppearing();
        }

        public void Dispose()
        {
            Disposing();
            ViewModel.Dispose();
        }

        private Dictionary<string, string> _navigationArgs;
        public Dictionary<string, string> NavigationArgs 
        { 
            get => _navigationArgs; 
            set
            {
                if (Equals(_navigationArgs, value)) return;
                _navigationArgs = value;
                OnPropertyChanged();
            }
        }

        protected virtual void Disposing()
        {
        }

        protected virtual void ViewModelInitialized()
        {
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            App.Logger().Trace($"{GetType().Name}.OnAppearing()");
            DetectDeviceOrientationChange();
            ViewModel.IsActive = true;
            ViewModel.RegisterEvents();
            // The new work awaits the previous tail, so an initialize never overlaps a pending
            // reset. Exceptions are logged and swallowed, so one failed step does not break the
            // chain for later steps.
            var pendingTask = _lifecycleTask;
            _lifecycleTask = Task.Run(async () =>
            {
                try
                {
                    await pendingTask;
                    await ViewModel.InitializeAsync(NavigationArgs);
                    ViewModelInitialized();
                }
                catch (System.Exception ex)
                {
                    App.Logger().Error(ex, $"{GetType().Name}.InitializeAsync failed");
                }
            });
        }

        private async Task ResetViewModel()
        {
            await ViewModel.ResetAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            App.Logger().Trace($"{GetType().Name}.OnDisappearing()");
            ViewModel.UnregisterEvents();
            ViewModel.IsActive = false;

            var pendingTask = _lifecycleTask;
            _lifecycleTask = Task.Run(async () =>
            {
                try
                {
                    await pendingTask;
                    await ResetViewModel();
                }
                catch (System.Exception ex)
                {
                    App.Logger().Error(ex, $"{GetType().Name}.ResetAsync failed");
                }
            });
        }

        /// <summary>
        /// CanNavigateBack and CanClose are computed and raise no change notice of their own, so
        /// bindings are refreshed here whenever the page is laid out.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            DetectDeviceOrientationChange();
            OnPropertyChanged(nameof(CanNavigateBack));
            OnPropertyChanged(nameof(CanClose));
        }

        /// <summary>
        /// An existing key is replaced rather than throwing on a duplicate, and the value is
        /// URI-unescaped first, so "a%20b" is stored as "a b".
        /// </summary>
        protected void AddNavigationArg(string key, string value)
        {
            if (NavigationArgs.ContainsKey(key))
            {
                NavigationArgs.Remove(key);
            }
            var name = System.Uri.UnescapeDataString(value);
            NavigationArgs.Add(key, name);
        }

        private void DetectDeviceOrientationChange()
        {
            // The first detection goes from null to the current orientation and only records it. A
            // later change, such as Portrait to Landscape, notifies the page first and then the
            // view model.
            if (DeviceOrientation != _device.Orientation)
            {
                var isInitialOrientationUpdated = DeviceOrientation != null;
                DeviceOrientation = _device.Orientation;
                if (isInitialOrientationUpdated)
                {
                    OnPageOrientationUpdated();
                    ViewModel.OnPageOrientationUpdated();
                }
            }
        }

        public virtual void OnPageOrientationUpdated()
        {

        }

        public virtual void SafeAreaDidChange()
        {
            // Top also gets the status bar padding. For example, an original top of 0, an inset of
            // 44 and a status bar padding of 20 give a top padding of 64.
            var safeAreaInsets = On<iOS>().SafeAreaInsets();
            safeAreaInsets.Top += StatusBarService.StatusBarPadding;  
            Padding = new Thickness(_originalPadding.Left + safeAreaInsets.Left, _originalPadding.Top + safeAreaInsets.Top, _originalPadding.Right + safeAreaInsets.Right, _originalPadding.Bottom + safeAreaInsets.Bottom);
        }
    }
}
