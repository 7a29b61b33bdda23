/*
 * Shows and hides the chart screen's pop-up menus and the dimming overlay behind them, driven by
 * property changes on the chart view model and its annotations and arrangements view models. The
 * constructor registers each menu with a scale or slide animation chosen by device idiom, and
 * stores the starting offsets of the slide menus. Each flag change goes through SetMenuState to
 * OpenMenu or CloseMenu, which look up the menu's registered animation. The IsPopoverMenuOpen flag
 * fades the overlay in or out, and tapping the overlay clears that flag. Disposing detaches the
 * handlers and drops every registration.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.XForms.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChartPopupMenusView : Grid
    {
        /// <summary>
        /// Overlay opacity after fading in, picked by the current app theme in ShowOverlay: lighter
        /// dimming for the light theme, darker for any other theme.
        /// </summary>
        const double OverlayOpacityLight = 0.3;
        const double OverlayOpacityDark = 0.6;

        /// <summary>
        /// Scale a menu starts from when opening and shrinks back to when closing. It grows to full
        /// size while fading in.
        /// </summary>
        const double AnimationScaleFromFactor = 0.5;
        const double AnimationScaleToFactor = 1;

        /// <summary>
        /// One entry per animated menu. OpenMenu and CloseMenu do nothing for a menu that has no
        /// entry here.
        /// </summary>
        readonly List<MenuInfo> _menuAnimations = new List<MenuInfo>();
        IChartViewModel _chartViewModel;

        /// <summary>
        /// Registration must come after InitializeComponent, because the named elements and their
        /// XAML translation offsets only exist once the markup has loaded.
        /// </summary>
        public ChartPopupMenusView()
        {
            InitializeComponent();

			// Phones slide most menus in and do not register _annotationToolSettingsView, so that
			// view is never animated on a phone. Other idioms scale every menu, including that
			// one.
			if (Device.Idiom == TargetIdiom.Phone)
			{
                SetupMenuAnimation(_overflowMenuView, AnimationType.Scale);
                SetupMenuAnimation(_annotationsView, AnimationType.Translation);
                SetupMenuAnimation(_chartPreferencesView, AnimationType.Translation);
                SetupMenuAnimation(_chartSettingsView, AnimationType.Translation);
                SetupMenuAnimation(_songsPopupLayout, AnimationType.Translation);
                SetupMenuAnimation(_songArrangementPopupLayout, AnimationType.Translation);
                SetupMenuAnimation(_arrangementsView, AnimationType.Translation);
			}
			else
			{
                SetupMenuAnimation(_overflowMenuView, AnimationType.Scale);
                SetupMenuAnimation(_annotationToolSettingsView, AnimationType.Scale);
                SetupMenuAnimation(_annotationsView, AnimationType.Scale);
                SetupMenuAnimation(_chartPreferencesView, AnimationType.Scale);
                SetupMenuAnimation(_chartSettingsView, AnimationType.Scale);
                SetupMenuAnimation(_songsPopupLayout, AnimationType.Scale);
                SetupMenuAnimation(_songArrangementPopupLayout, AnimationType.Scale);
                SetupMenuAnimation(_arrangementsView, AnimationType.Scale);
			}
        }

        void SetupMenuAnimation(VisualElement menu, AnimationType animationType)
        {
            switch (animationType)
            {
                case AnimationType.Translation:
                    // The offsets are read at registration, which happens before any animation
                    // runs, so they are the menu's resting off-screen position that closing slides
                    // back to.
                    _menuAnimations.Add(new MenuInfo { Menu = menu, AnimationType = animationType, TranslationX = menu.TranslationX, TranslationY = menu.TranslationY });
                    break;
                case AnimationType.Scale:
                    _menuAnimations.Add(new MenuInfo { Menu = menu, AnimationType = animationType });
                    break;
            }
        }

        /// <summary>
        /// Detaching from the previous view model before attaching to the new one keeps each
        /// handler subscribed once, and stops menus from reacting to a view model that is no longer
        /// bound.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            if (_chartViewModel != null)
            {
                _chartViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                _chartViewModel.AnnotationsViewModel.PropertyChanged -= AnnotationsViewModelOnPropertyChanged;
                _chartViewModel.ArrangementsViewModel.PropertyChanged -= ArrangementsViewModelOnPropertyChanged;
            }

            if (BindingContext is IChartViewModel chartViewModel)
            {
                _chartViewModel = chartViewModel;
                _chartViewModel.PropertyChanged += ViewModel_PropertyChanged;

                _chartViewModel.AnnotationsViewModel.PropertyChanged += AnnotationsViewModelOnPropertyChanged;
                _chartViewModel.ArrangementsViewModel.PropertyChanged += ArrangementsViewModelOnPropertyChanged;
            }
        }

        /// <summary>
        /// After this runs the list is empty, so any later open or close request returns without
        /// animating.
        /// </summary>
        public void Disposing()
        {
            if(_chartViewModel != null)
			{
                _chartViewModel.PropertyChanged -= ViewModel_PropertyChanged;
                _chartViewModel.AnnotationsViewModel.PropertyChanged -= AnnotationsViewModelOnPropertyChanged;
                _chartViewModel.ArrangementsViewModel.PropertyChanged -= ArrangementsViewModelOnPropertyChanged;
            }

            _menuAnimations.Clear();
        }

        /// <summary>
        /// The view and overlay are made visible first so the fade can be seen. The overlay is
        /// expected to start from opacity 0, where HideOverlay leaves it.
        /// </summary>
        async Task ShowOverlay()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                IsVisible = true;
                _overlayLayout.IsVisible = true;
            });

            if (FormsApp.CurrentTheme == ApplicationTheme.Light)
                await _overlayLayout.FadeTo(OverlayOpacityLight);
            else
                await _overlayLayout.FadeTo(OverlayOpacityDark);
        }

        /// <summary>
        /// Visibility is switched off only after the fade to 0 finishes, so the overlay fades out
        /// instead of vanishing. Drop-downs in the settings and preferences menus are closed at the
        /// same time.
        /// </summary>
        async Task HideOverlay()
        {
            await _overlayLayout.FadeTo(0);

            Device.BeginInvokeOnMainThread(() =>
            {
                _chartSettingsView.CloseDropDowns();
                _chartPreferencesView.CloseDropDowns();
                _overlayLayout.IsVisible = false;
                IsVisible = false;
            });
        }

        /// <summary>
        /// Open example: the scale is set to 0.5, then the menu grows to 1 while its opacity rises
        /// to 1, and both animations run together.
        /// </summary>
        async Task AnimateOpenWithScale(VisualElement menu)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                menu.Scale = AnimationScaleFromFactor;
                menu.IsVisible = true;
            });

            await Task.WhenAll(menu.ScaleTo(AnimationScaleToFactor), menu.FadeTo(1));
        }

        /// <summary>
        /// This is the reverse of opening: the menu shrinks to 0.5 and fades to 0, then it is
        /// hidden. That leaves opacity 0 for the next open to fade up from.
        /// </summary>
        async Task AnimateCloseWithScale(VisualElement menu)
        {
            await Task.WhenAll(menu.ScaleTo(AnimationScaleFromFactor), menu.FadeTo(0));
            Device.BeginInvokeOnMainThread(() => menu.IsVisible = false);
        }

        /// <summary>
        /// Sliding to 0,0 moves the menu from its stored off-screen offset to its layout position.
        /// </summary>
        async Task AnimateOpenWithTranslation(VisualElement menu)
        {
            Device.BeginInvokeOnMainThread(() => menu.IsVisible = true);
            await menu.TranslateTo(0, 0);
        }

        /// <summary>
        /// The menu is sent back to the offsets stored at registration, then hidden once it gets
        /// there.
        /// </summary>
        async Task AnimateCloseWithTranslation(VisualElement menu, double transationX, double translationY)
        {
            await menu.TranslateTo(transationX, translationY);
            Device.BeginInvokeOnMainThread(() => menu.IsVisible = false);
        }

        async Task OpenMenu(VisualElement menu)
        {
            // The menu is matched by reference. A menu that was never registered, or any menu
            // after Disposing, is left unchanged.
            var menuInfo = _menuAnimations.FirstOrDefault(x => x.Menu == menu);

            if (menuInfo == null)
                return;

            switch (menuInfo.AnimationType)
            {
                case AnimationType.Scale:
                    await AnimateOpenWithScale(menu);
                    break;

                case AnimationType.Translation:
                    await AnimateOpenWithTranslation(menu);
                    break;
            }
        }

        async Task CloseMenu(VisualElement menu)
        {
            var menuInfo = _menuAnimations.FirstOrDefault(x => x.Menu == menu);

            if (menuInfo == null)
                return;

            switch (menuInfo.AnimationType)
            {
                case AnimationType.Scale:
                    await AnimateCloseWithScale(menu);
                    break;

                case AnimationType.Translation:
                    await AnimateCloseWithTranslation(menu, menuInfo.TranslationX, menuInfo.TranslationY);
                    break;
            }
        }

        /// <summary>
        /// Every handler calls this single entry point, which passes the view model's current flag
        /// value on to the right animation.
        /// </summary>
        async Task SetMenuState(VisualElement menu, bool isOpen)
        {
            if (isOpen)
                await OpenMenu(menu);
            else
                await CloseMenu(menu);
        }

        /// <summary>
        /// Tapping the dimmed area discards pending changes in whichever panel is showing,
        /// preferences first and otherwise settings. It then clears IsPopoverMenuOpen, and the
        /// change notification for that flag is what hides the overlay in
        /// ViewModel_PropertyChanged.
        /// </summary>
        async void OverlayLayout_Tapped(object sender, EventArgs e)
        {
            if (_chartViewModel.ShowChartCustomizations && _chartPreferencesView.BindingContext is ChartPreferencesViewModel customizations)
                await customizations.InitializeAsync(null);
			else if(_chartViewModel.ShowChartSettings && _chartSettingsView.BindingContext is ChartSettingsViewModel settings)
			{
                await settings.ResetAsync();
			}

            _chartViewModel.IsPopoverMenuOpen = false;
        }

        /// <summary>
        /// Both checks are plain ifs, but one notification carries one property name, so at most
        /// one menu changes per event.
        /// </summary>
        async void AnnotationsViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IAnnotationsViewModel.IsAnnotationToolSettingsShowing))
            {
                await SetMenuState(_annotationToolSettingsView, _chartViewModel.AnnotationsViewModel.IsAnnotationToolSettingsShowing);
            }

            if (e.PropertyName == nameof(IAnnotationsViewModel.IsAnnotationSelectionShowing))
            {
                await SetMenuState(_annotationsView, _chartViewModel.AnnotationsViewModel.IsAnnotationSelectionShowing);
            }
        }

        async void ArrangementsViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {            
            if (e.PropertyName == nameof(IArrangementsViewModel.IsArrangementSelectionShowing))
            {
                await SetMenuState(_arrangementsView, _chartViewModel.ArrangementsViewModel.IsArrangementSelectionShowing);
            }
        }

        /// <summary>
        /// Each flag maps to one menu or to the overlay, and property names not listed here are
        /// ignored. The flag is read again from the view model when the event arrives, not taken
        /// from the event.
        /// </summary>
        async void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IChartViewModel.ShowOverflowMenu):

                    await SetMenuState(_overflowMenuView, _chartViewModel.ShowOverflowMenu);
                    break;

                case nameof(IChartViewModel.ShowChartCustomizations):

                    await SetMenuState(_chartPreferencesView, _chartViewModel.ShowChartCustomizations);
                    break;

                case nameof(IChartViewModel.ShowChartSettings):

                    await SetMenuState(_chartSettingsView, _chartViewModel.ShowChartSettings);
                    break;

                case nameof(IChartViewModel.IsSetlistSongsMenuOpen):

                    await SetMenuState(_songsPopupLayout, _chartViewModel.IsSetlistSongsMenuOpen);
                    break;

                case nameof(IChartViewModel.ShowAddArrangementSectionSelection):

                    await SetMenuState(_songArrangementPopupLayout, _chartViewModel.ShowAddArrangementSectionSelection);
                    break;

                // The overlay has its own animation path, separate from the menus, so a menu and
                // the overlay can animate at the same time.
                case nameof(IChartViewModel.IsPopoverMenuOpen):

                    if (_chartViewModel.IsPopoverMenuOpen)
                        await ShowOverlay();
                    else
                        await HideOverlay();

                    break;
            }
        }

        /// <summary>
        /// The clip rectangle is kept at the view's current width and height, with its origin at
        /// 0,0.
        /// </summary>
        void _annotationsView_SizeChanged(object sender, EventArgs e)
        {
            _annotationsViewGridClip.Rect = new Rect { Height = _annotationsView.Height, Width = _annotationsView.Width };
        }

        /// <summary>
        /// The arrangements view uses the same sizing as the annotations clip above.
        /// </summary>
        void _arrangementsView_SizeChanged(object sender, EventArgs e)
        {
            _arrangementsViewClip.Rect = new Rect { Height = _arrangementsView.Height, Width = _arrangementsView.Width };
        }
    }
}
