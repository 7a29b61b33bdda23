/*
 * Code-behind for the setlist page. It gets its own view model from the IoC container and records
 * Shell query values as navigation arguments. While the page is visible it listens on the app
 * messenger for screen capture, measured-chart, section activation, theme and section-highlight
 * messages. Section jumps go through ScrollToSection, which scrolls the song map and then either
 * selects the carousel page holding the section (paged layout) or sends a ScrollToSectionMessage
 * (other layouts). Size and orientation changes both lead to UpdateZoomAndChartPages, and a flag
 * set during orientation handling stops the size-changed handler from starting a second rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Resources;
using ChartBuilder.Core.Services;
using ChartBuilder.Core.Utility;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.Messages;
using ChartBuilder.XForms.ViewModels;
using ChartBuilder.XForms.Utility;
using ChartBuilder.XForms.Views;
using GalaSoft.MvvmLight.Ioc;

namespace ChartBuilder.XForms.Pages
{
	[QueryProperty(nameof(SetlistID), nameof(SetlistID))]
	[QueryProperty(nameof(Version), nameof(Version))]
	[QueryProperty(nameof(SetlistSongID), nameof(SetlistSongID))]
	[QueryProperty(nameof(SyncWithPlayback), nameof(SyncWithPlayback))]
	[QueryProperty(nameof(ForceInitialize), nameof(ForceInitialize))]
	[QueryProperty(nameof(ShowDemoSetlist), nameof(ShowDemoSetlist))]
	[QueryProperty(nameof(AutoUpdate), nameof(AutoUpdate))]
	public partial class SetlistPage : MvvmContentPage
	{
		private double _lastRenderSectionWidth;
		/// <summary>
		/// True only while OnPageOrientationUpdated runs, so that CarouselView_SizeChanged returns
		/// early instead of also rebuilding the pages.
		/// </summary>
		private bool _pageOrientationUpdated;

		public override bool AddTabBarPadding { get; } = false;

		public SetlistPage()
		{
			// GetInstanceWithoutCaching creates a fresh view model for each page instance rather
			// than returning a shared one.
			ViewModel = SimpleIoc.Default.GetInstanceWithoutCaching<ISetlistViewModel>();
			ViewModel.PropertyChanged += ViewModel_PropertyChanged;
			InitializeComponent();
		}

		protected override void Disposing()
		{
			// clean up
			if (_carouselView != null)
			{
				// Copies the children into a list first, then disposes each page view.
				List<PagedChartPageView> pageViews = _carouselView.Children.OfType<PagedChartPageView>().ToList();
				foreach (PagedChartPageView pageView in pageViews)
				{
					pageView.Dispose();
				}
			}

			_popupMenusView.Disposing();
			_rehearsalMixView.Dispose();

			base.Disposing();
		}

		/// <summary>
		/// The query properties are write-only; each value is only stored as a navigation argument
		/// under its own name.
		/// </summary>
		public string SetlistID { set=> AddNavigationArg(nameof(SetlistID), value); }
		public string Version { set=> AddNavigationArg(nameof(Version), value); }
		public string SetlistSongID { set => AddNavigationArg(nameof(SetlistSongID), value); }
		public string SyncWithPlayback { set => AddNavigationArg(nameof(SyncWithPlayback), value); }
		public string ForceInitialize {  set => AddNavigationArg(nameof(ForceInitialize), value); }
		public string ShowDemoSetlist {  set => AddNavigationArg(nameof(ShowDemoSetlist), value); }
		public string AutoUpdate { set => AddNavigationArg(nameof(AutoUpdate), value); }

		public new ISetlistViewModel ViewModel
		{
			get => (ISetlistViewModel)base.ViewModel;
			set
			{
				// Skipping an equal value avoids raising PropertyChanged when nothing changed.
				if (Equals(ViewModel, value)) return;
				base.ViewModel = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Phones get a fixed 320; other idioms get 75% of the main page width, e.g. 1024 → 768.
		/// </summary>
		public double SetlistDropdownWidth => Device.Idiom == TargetIdiom.Phone ? 320 : Application.Current.MainPage.Width * .75;
		public double PopupWidth => Device.Idiom == TargetIdiom.Phone ? Application.Current.MainPage.Width : 408;

		public override async void OnPageOrientationUpdated()
		{
			base.OnPageOrientationUpdated();
			_pageOrientationUpdated = true;
			var vm = (SetlistViewModel)ViewModel;

			// If some other operation already shows the busy overlay, this method neither sets nor
			// clears it, so it doesn't hide that operation's overlay when it finishes.
			bool alreadyBusy = vm.IsBusy;

			if (!alreadyBusy)
			{
				vm.IsBusy = true;
				vm.BusyProgress = 100;
				vm.BusyMessage = AppResources.PreparingChartsText;
				vm.SetlistSongBusyMessage = vm.CurrentChart?.Title;
			}

			await UpdateZoomAndChartPages();

			if (!alreadyBusy)
			{
				vm.IsBusy = false;
				vm.BusyProgress = 0;
				vm.SetlistSongBusyMessage = null;
				vm.BusyMessage = null;
			}

			// This is cleared only after the awaited rebuild, which includes the 300 ms delay, so
			// size changes during that window are ignored.
			_pageOrientationUpdated = false;
		}

		protected override void OnAppearing()
		{
			// API failure notifications are off while this page is visible; OnDisappearing turns
			// them back on.
			App.NotifyUserOnApiFailure = false;
			base.OnAppearing();
			_lastRenderSectionWidth = FormsApp.SectionWidth;

			FormsApp.SetCurrentChart(ViewModel.CurrentChart);
			ViewModel.UpdateActiveChart(true);
			// Each registration here has a matching Unregister in OnDisappearing, so a hidden page
			// doesn't react to these messages.
			App.Messenger.Register<ScreenCaptureDetectedMessage>(this, OnScreenCaptureDetected);
			App.Messenger.Register<MeasuredChartsUpdatedMessage>(this, HandleMeasuredChartsUpdated);
			App.Messenger.Register<ActivateSongSectionRequestMessage>(this, HandleActivateSongSectionRequest);
			App.Messenger.Register<ApplicationThemeChangedMessage>(this, HandleApplicationThemeChanged);
			App.Messenger.Register<HighlightSectionMessage>(this, HandleHighlightSectionMessage);
		}

		protected override void OnDisappearing()
		{
			App.NotifyUserOnApiFailure = true;
			ViewModel.IsPopoverMenuOpen = false;
			ViewModel.UpdateActiveChart(false);
			App.Messenger.Unregister<ScreenCaptureDetectedMessage>(this, OnScreenCaptureDetected);
			App.Messenger.Unregister<MeasuredChartsUpdatedMessage>(this, HandleMeasuredChartsUpdated);
			App.Messenger.Unregister<ActivateSongSectionRequestMessage>(this, HandleActivateSongSectionRequest);
			App.Messenger.Unregister<ApplicationThemeChangedMessage>(this, HandleApplicationThemeChanged);
			App.Messenger.Unregister<HighlightSectionMessage>(this, HandleHighlightSectionMessage);
			base.OnDisappearing();
		}

		private async void OnScreenCaptureDetected(ScreenCaptureDetectedMessage message)
		{
			IUserScreenCaptureNotifier notifier = SimpleIoc.Default.GetInstance<IUserScreenCaptureNotifier>();
			await notifier.NotifyUserOfScreenCaptureAsync(ViewModel.CurrentChart, message.CaptureType);
		}

		private async void HandleMeasuredChartsUpdated(MeasuredChartsUpdatedMessage message)
		{
			// Only updates that come from the setlist rebuild the chart pages.
			if (message.Source == MeasuredChartUpdatedMessageSource.Setlist)
			{
				await SetChartPages(true);
			}
		}

		private void SongMap_OnSectionSelected(object sender, Section section)
		{
			// Section taps are ignored while the rehearsal mix player is shown.
			if (!ViewModel.ShowRehearsalMixPlayer) ScrollToSection(section);
		}

		private void HandleActivateSongSectionRequest(ActivateSongSectionRequestMessage message)
		{
			var chartPages = ViewModel.ChartPages
				.Where(p => p.SetlistSongID == ViewModel.CurrentChart.SetlistSong.ID);

			var sections = chartPages?.SectionList();
			
			if (sections?.Any() ?? false)
			{
				// The message picks the section from this song's sections; when it resolves none,
				// the first section is used.
				var sectionsToScrollTo = message.ResolveSectionIDToActivate(sections) ??
										 sections.First();

				ScrollToSection(sectionsToScrollTo);
			}
		}

		private void HandleHighlightSectionMessage(HighlightSectionMessage message)
		{
			Section scrollToSection = null;

			if (ViewModel.CurrentChart?.Sections != null)
			{
				// A match on SetlistSongSectionID wins; only if none matches is the plain section
				// ID compared.
				scrollToSection =
					ViewModel.CurrentChart.Sections.FirstOrDefault(
						s => s.SetlistSongSectionID == message.SectionID) ??
					ViewModel.CurrentChart.Sections.FirstOrDefault(s =>
						 s.ID == message.SectionID);
			}

			// Only the song map scrolls here; the chart itself is not moved.
			if (scrollToSection != null) _songMap.ScrollToSection(scrollToSection.ID, scrollToSection.SetlistSongSectionID);
		}

		private void ScrollToSection(Section section)
		{
			if (section == null) return;
			_songMap.ScrollToSection(section.ID, section.SetlistSongSectionID);

			// paged view needs to scroll its carousel
			// fixed view needs to update page offset
			if (FormsApp.ChartCustomizations.ChartLayout.Type == ChartLayout.Paging)
			{
				// Finds the paged page of the current chart and setlist song whose left or right
				// column holds the section. Its position in ChartPages is then used as the
				// carousel index, so the two orders must match.
				BaseChartPage pagedChartPage =
					ViewModel.ChartPages
						.Where(p => p is PagedChartPage)
						.FirstOrDefault(s =>
							s.ChartID == ViewModel.CurrentChart.ID &&
							s.SetlistSongID == ViewModel.CurrentChart.SetlistSong.ID &&
							(((PagedChartPage)s).LeftSections.Any(r => r.ID == section.ID) ||
							 ((PagedChartPage)s).RightSections.Any(r => r.ID == section.ID)));

				if (pagedChartPage != null)
				{
					var index = ViewModel.ChartPages.IndexOf(pagedChartPage);
					// The carousel selection is set on the main thread.
					Device.BeginInvokeOnMainThread(() => { _carouselView.SelectedIndex = index; });
				}
			}
			else
			{
				Core.App.Messenger.Send(new ScrollToSectionMessage(ViewModel.CurrentChart.ID,
																   ViewModel.CurrentChart.SetlistSong.ID,
																   section.ID,
																   section.SetlistSongSectionID));
			}
		}

		private async void CarouselView_SizeChanged(object sender, EventArgs e)
		{
			if (_pageOrientationUpdated) return;
			await UpdateZoomAndChartPages();
		}

		private async Task UpdateZoomAndChartPages()
		{
			// On iOS, reset the zoom of the pdf views
			if (DeviceInfo.Platform == DevicePlatform.iOS)
			{
				// Resets the zoom of every PDF scroll view in the carousel before the pages are
				// rebuilt.
				foreach (var child in _carouselView.Children)
				{
					if (child is PdfScrolledView pdfScrolledView &&
						pdfScrolledView.Content is Controls.CustomScrollView customScrollView)
					{
						customScrollView.OnZoomReset();
					}
				}
			}

			// While chart customization changes are being applied, that process re-renders the
			// charts itself, so the rebuild is skipped.
			if (FormsApp.ChartCustomizations?.ApplyingChanges ?? false)
			{
				App.Logger().Trace("Ignoring re-render chart, because change in chart customizations will do it");
			}
			else
			{
				// Wait until Total Layout is complete before re-rendering and setting ChartPages
				// Waits 300 ms so layout can settle, then rebuilds the chart pages with false.
				await Task.Delay(300);
				await SetChartPages(false);
			}
		}

		/// <summary>
		/// Builds the setlist's pages for the carousel's height; the charts are measured again
		/// first when the section width changed since the last build.
		/// </summary>
		private Task SetChartPages(bool pagesHaveBeenReset)
		{
			var measureCharts = _lastRenderSectionWidth != FormsApp.SectionWidth;
			_lastRenderSectionWidth = FormsApp.SectionWidth;
			return ((SetlistViewModel)ViewModel).SetSetlistPagesAsync(_carouselView.Height, pagesHaveBeenReset, measureCharts);
		}

		private void ViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			SetlistViewModel vm = (SetlistViewModel)ViewModel;

			if (e.PropertyName == nameof(vm.CurrentChart))
			{
				// A new current chart moves the song map back to its start.
				_songMap.ScrollToStart();
			}

			else if (e.PropertyName == nameof(vm.BusyProgress))
			{
				// BusyProgress runs 0–100 and is mapped to a 0–1 fraction animated linearly over
				// 1000 ms, e.g. 40 → 0.4.
				_animationView.ProgressTo(vm.BusyProgress / 100d, 1000, Easing.Linear);
			}
		}

		private void HandleApplicationThemeChanged(ApplicationThemeChangedMessage obj)
		{
			// A theme change rebuilds the chart pages with true, the same call made for setlist
			// measured-chart updates.
			SetChartPages(true);
		}
	}
}
