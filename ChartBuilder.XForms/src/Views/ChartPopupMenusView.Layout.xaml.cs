/*
 * Builds in code a popup layer: a transparent three-row grid holding a dimmed overlay and a
 * content grid that stacks an overflow menu and several hidden popups. Taps on the overlay or
 * content area both raise OverlayLayout_Tapped. Popup sizes and start positions depend on device
 * idiom, and the built views are stored in the fields.
 */
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.PancakeView;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    public partial class ChartPopupMenusView : Grid
    {
        private ChartPopupMenusView _chartPopupMenusView;
        private Grid _overlayLayout, _annotationsView, _arrangementsView;
        private Frame _overflowMenuView;
        private ChartPreferencesView _chartPreferencesView;
        private ChartSettingsView _chartSettingsView;
        private RoundRectangleGeometry _annotationsViewGridClip, _arrangementsViewClip;
        private PancakeView _annotationToolSettingsView, _songsPopupLayout;
        private CollectionView _songsListView;
        private SectionSelectionView _songArrangementPopupLayout;

        private object CreateSongItemTemplate()
        {
            var songRowView = new SetlistSongRowView { AutoSize = true };
            // Binding to this view's BindingContext, not the row item, makes every row run the
            // same ViewSetlistSongCommand.
            songRowView.SetBinding(SetlistSongRowView.TapCommandProperty, new Binding("BindingContext.ViewSetlistSongCommand", source: this));
            return new Frame { Margin = 12, Padding = 0, HasShadow = false, Content = songRowView };
        }

        private static T OnIdiom<T>(T phone, T other)
        {
            // Phones get the first value; tablets, desktops and every other idiom get the second.
            return Device.Idiom == TargetIdiom.Phone ? phone : other;
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static object FindStaticResource(string key)
        {
            return Application.Current.Resources[key];
        }

        private static TapGestureRecognizer CommandTap(string commandPath)
        {
            var tap = new TapGestureRecognizer();
            tap.SetBinding(TapGestureRecognizer.CommandProperty, commandPath);
            return tap;
        }

        /// <summary>
        /// Phone popups start 400 units lower, while other popups start at half scale with zero
        /// opacity.
        /// </summary>
        private void InitializeComponent()
        {
            Margin = new Thickness(0, -60, 0, -60);
            Padding = new Thickness(0);
            BackgroundColor = Color.Transparent;
            ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Star } };
            ColumnSpacing = 0;
            IsVisible = false;
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(60) },
                new RowDefinition { Height = new GridLength(56) },
                new RowDefinition { Height = GridLength.Star }
            };
            RowSpacing = 0;

            // Dimmed overlay behind the popups
            var overlayLayout = new Grid
            {
                Margin = new Thickness(0, -60, 0, -40),
                BackgroundColor = (ColorReference)FindStaticResource("OverlayColor"),
                Opacity = 0
            };
            Grid.SetRow(overlayLayout, 0);
            Grid.SetRowSpan(overlayLayout, 3);
            var overlayTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            overlayTap.Tapped += OverlayLayout_Tapped;
            overlayLayout.GestureRecognizers.Add(overlayTap);
            Children.Add(overlayLayout);

            var contentGrid = new Grid
            {
                BackgroundColor = Color.Transparent,
                ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Star } },
                RowDefinitions = new RowDefinitionCollection { new RowDefinition { Height = GridLength.Star } },
                RowSpacing = 0
            };
            Grid.SetRow(contentGrid, 2);
            var contentTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            contentTap.Tapped += OverlayLayout_Tapped;
            contentGrid.GestureRecognizers.Add(contentTap);

            // Overflow menu
            var overflowMenuView = new Frame
            {
                Margin = new Thickness(0, 7, 7, 0),
                Padding = new Thickness(0),
                CornerRadius = 8f,
                HasShadow = false,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                IsVisible = false,
                VerticalOptions = LayoutOptions.StartAndExpand
            };
            overflowMenuView.SetDynamicResource(VisualElement.BackgroundColorProperty, "MenuBackgroundColor");

            var labelStyle = new Style(typeof(Label));
            labelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("LabelTextColor") });
            labelStyle.Setters.Add(new Setter { Property = Label.PaddingProperty, Value = new Thickness(16, 4, 32, 4) });
            overflowMenuView.Resources.Add(labelStyle);

            var separatorStyle = new Style(typeof(BoxView));
            separatorStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 1d });
            separatorStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = new DynamicResource("SeparatorColor") });
            separatorStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(16, 0) });
            overflowMenuView.Resources.Add(separatorStyle);

            var badgeStyle = new Style(typeof(Ellipse)) { BasedOn = (Style)FindStaticResource("NotificationBadge") };
            badgeStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 4, 16, 0) });
            overflowMenuView.Resources.Add(badgeStyle);

            var gridStyle = new Style(typeof(Grid));
            gridStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.StartAndExpand });
            overflowMenuView.Resources.Add(gridStyle);

            var menuItems = new StackLayout { Padding = new Thickness(0, 8, 0, 8) };

            var annotationsLabel = new Label
            {
                IsVisible = OnIdiom(true, false),
                Text = Translate("AnnotationsText")
            };
            annotationsLabel.SetBinding(VisualElement.IsEnabledProperty, "EnableAnnotationMenu");
            annotationsLabel.GestureRecognizers.Add(CommandTap("OpenAnnotationsToolbarCommand"));
            var disabledTrigger = new Trigger(typeof(Label))
            {
                Property = VisualElement.IsEnabledProperty,
                Value = false
            };
            disabledTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("LabelText2Color") });
            annotationsLabel.Triggers.Add(disabledTrigger);
            menuItems.Children.Add(annotationsLabel);

            menuItems.Children.Add(new BoxView { IsVisible = OnIdiom(true, false) });

            var preferencesLabel = new Label { Text = Translate("ChartPreferencesText") };
            preferencesLabel.GestureRecognizers.Add(CommandTap("ToggleShowChartCustomizationsCommand"));
            menuItems.Children.Add(preferencesLabel);

            var editSeparator = new BoxView();
            editSeparator.SetBinding(VisualElement.IsVisibleProperty, "CanEditArrangement");
            menuItems.Children.Add(editSeparator);

            var editSongMapLabel = new Label { Text = Translate("EditSongMapText") };
            editSongMapLabel.SetBinding(VisualElement.IsVisibleProperty, "CanEditArrangement");
            editSongMapLabel.GestureRecognizers.Add(CommandTap("EnterArrangementEditModeCommand"));
            menuItems.Children.Add(editSongMapLabel);

            var saveSeparator = new BoxView();
            saveSeparator.SetBinding(VisualElement.IsVisibleProperty, "HasLocalChanges");
            menuItems.Children.Add(saveSeparator);

            var saveLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            saveLayout.SetBinding(VisualElement.IsVisibleProperty, "HasLocalChanges");
            saveLayout.GestureRecognizers.Add(CommandTap("SaveSetlistCommand"));
            saveLayout.Children.Add(new Label { Text = Translate("SaveToCloudText") });
            saveLayout.Children.Add(new Ellipse());
            menuItems.Children.Add(saveLayout);

            overflowMenuView.Content = menuItems;
            contentGrid.Children.Add(overflowMenuView);

            // Chart preferences
            var chartPreferencesView = new ChartPreferencesView
            {
                Margin = OnIdiom(new Thickness(0), new Thickness(16, 0, 16, 74)),
                HorizontalOptions = OnIdiom(LayoutOptions.Fill, LayoutOptions.EndAndExpand),
                IsVisible = false,
                Opacity = OnIdiom(1.0, 0.0),
                Scale = OnIdiom(1.0, 0.5),
                TranslationX = 0,
                TranslationY = OnIdiom(400d, 0d),
                VerticalOptions = OnIdiom(LayoutOptions.End, LayoutOptions.StartAndExpand),
                WidthRequest = OnIdiom(-1d, 400d)
            };
            chartPreferencesView.SetBinding(ChartPreferencesView.ChartViewModelProperty, new Binding("BindingContext", source: this));
            contentGrid.Children.Add(chartPreferencesView);

            // Chart settings
            var chartSettingsView = new ChartSettingsView
            {
                Margin = OnIdiom(new Thickness(0), new Thickness(16, 0, 16, 74)),
                HorizontalOptions = OnIdiom(LayoutOptions.Fill, LayoutOptions.EndAndExpand),
                IsVisible = false,
                Opacity = OnIdiom(1.0, 0.0),
                Scale = OnIdiom(1.0, 0.5),
                TranslationX = 0,
                TranslationY = OnIdiom(400d, 0d),
                VerticalOptions = OnIdiom(LayoutOptions.End, LayoutOptions.StartAndExpand),
                WidthRequest = OnIdiom(-1d, 368d)
            };
            chartSettingsView.SetBinding(BindingContextProperty, "ChartSettingsViewModel");
            chartSettingsView.SetBinding(ChartSettingsView.ChartViewModelProperty, new Binding("BindingContext", source: this));
            contentGrid.Children.Add(chartSettingsView);

            // Annotations
            var annotationsView = new Grid
            {
                Margin = OnIdiom(new Thickness(0), new Thickness(16, 0, 16, 74)),
                HorizontalOptions = OnIdiom(LayoutOptions.Fill, LayoutOptions.Center),
                IsVisible = false,
                TranslationY = OnIdiom(400d, 0d),
                VerticalOptions = OnIdiom(LayoutOptions.End, LayoutOptions.StartAndExpand)
            };
            annotationsView.SetDynamicResource(VisualElement.BackgroundColorProperty, "MenuBackgroundColor");
            annotationsView.SizeChanged += _annotationsView_SizeChanged;
            var annotationsViewGridClip = new RoundRectangleGeometry
            {
                CornerRadius = OnIdiom(new CornerRadius(8, 8, 0, 0), new CornerRadius(8))
            };
            annotationsView.Clip = annotationsViewGridClip;
            var annotationsContent = new AnnotationsView();
            annotationsContent.SetBinding(BindingContextProperty, "AnnotationsViewModel");
            annotationsView.Children.Add(annotationsContent);
            contentGrid.Children.Add(annotationsView);

            // Arrangements
            var arrangementsView = new Grid
            {
                Margin = OnIdiom(new Thickness(0), new Thickness(16, 0, 16, 74)),
                Padding = new Thickness(0),
                HorizontalOptions = OnIdiom(LayoutOptions.Fill, LayoutOptions.Center),
                IsVisible = false,
                TranslationY = OnIdiom(400d, 0d),
                VerticalOptions = OnIdiom(LayoutOptions.End, LayoutOptions.StartAndExpand)
            };
            arrangementsView.SetDynamicResource(VisualElement.BackgroundColorProperty, "MenuBackgroundColor");
            arrangementsView.SizeChanged += _arrangementsView_SizeChanged;
            var arrangementsViewClip = new RoundRectangleGeometry { CornerRadius = new CornerRadius(8, 8, 0, 0) };
            arrangementsView.Clip = arrangementsViewClip;
            var arrangementsContent = new ArrangementsView();
            arrangementsContent.SetBinding(BindingContextProperty, "ArrangementsViewModel");
            arrangementsView.Children.Add(arrangementsContent);
            contentGrid.Children.Add(arrangementsView);

            // Annotation tool settings (a hidden placeholder on phones)
            var phoneToolSettingsPlaceholder = new ContentView { IsVisible = false };
            var annotationToolSettingsView = new PancakeView
            {
                Margin = new Thickness(16, 0, 16, 0),
                CornerRadius = new CornerRadius(8),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                IsVisible = false,
                Opacity = OnIdiom(1.0, 0.0),
                Scale = OnIdiom(1.0, 0.5),
                VerticalOptions = LayoutOptions.StartAndExpand,
                WidthRequest = 380
            };
            annotationToolSettingsView.SetDynamicResource(VisualElement.BackgroundColorProperty, "MenuBackgroundColor");
            var toolSettingsContent = new AnnotationToolSettingsView { Margin = new Thickness(24) };
            toolSettingsContent.SetBinding(BindingContextProperty, "AnnotationsViewModel");
            toolSettingsContent.SetBinding(AnnotationToolSettingsView.SelectColorCommandProperty, "SelectColorCommand");
            annotationToolSettingsView.Content = toolSettingsContent;
            contentGrid.Children.Add(OnIdiom<View>(phoneToolSettingsPlaceholder, annotationToolSettingsView));

            // Setlist songs
            var songsPopupLayout = new PancakeView
            {
                Margin = OnIdiom(new Thickness(0), new Thickness(16, 0, 16, 74)),
                CornerRadius = OnIdiom(new CornerRadius(8, 8, 0, 0), new CornerRadius(8)),
                HorizontalOptions = OnIdiom(LayoutOptions.Fill, LayoutOptions.Center),
                IsVisible = false,
                TranslationY = OnIdiom(400d, 0d),
                VerticalOptions = OnIdiom(LayoutOptions.End, LayoutOptions.StartAndExpand)
            };
            songsPopupLayout.SetDynamicResource(VisualElement.BackgroundColorProperty, "MenuBackgroundColor");

            var songsPopupGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection { new ColumnDefinition { Width = GridLength.Auto } },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                },
                RowSpacing = 0
            };

            var songsListGrid = new Grid
            {
                HeightRequest = OnIdiom(444d, -1d),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                WidthRequest = OnIdiom(-1d, 400d)
            };
            songsListGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "MenuBackgroundColor");

            var setlistHeader = new SetlistBuilderHeaderView
            {
                Padding = new Thickness(10),
                ShowCloseButton = OnIdiom(true, false)
            };
            setlistHeader.SetBinding(BindingContextProperty, "Setlist");
            setlistHeader.SetBinding(SetlistBuilderHeaderView.CloseCommandProperty, new Binding("BindingContext.ClosePopoversCommand", source: this));
            songsListGrid.Children.Add(setlistHeader);

            var songsListView = new CollectionView
            {
                HeightRequest = 450,
                ItemTemplate = new DataTemplate(CreateSongItemTemplate)
            };
            Grid.SetRow(songsListView, 1);
            songsListView.SetBinding(ItemsView.ItemsSourceProperty, "Setlist.Songs");
            songsListGrid.Children.Add(songsListView);
            songsPopupGrid.Children.Add(songsListGrid);

            var songsBottomSpacer = new Grid
            {
                HeightRequest = Device.RuntimePlatform == Device.Android ? 87d : 40d,
                IsVisible = OnIdiom(true, false)
            };
            Grid.SetRow(songsBottomSpacer, 1);
            songsBottomSpacer.SetDynamicResource(VisualElement.BackgroundColorProperty, "MenuBackgroundColor");
            songsPopupGrid.Children.Add(songsBottomSpacer);

            songsPopupLayout.Content = songsPopupGrid;
            contentGrid.Children.Add(songsPopupLayout);

            // Song arrangement sections
            var songArrangementPopupLayout = new SectionSelectionView
            {
                Margin = OnIdiom(new Thickness(0), new Thickness(16, 0, 16, 74)),
                HorizontalOptions = LayoutOptions.Center,
                IsVisible = false,
                TranslationY = OnIdiom(200d, 0d),
                VerticalOptions = LayoutOptions.Center
            };
            contentGrid.Children.Add(songArrangementPopupLayout);

            Children.Add(contentGrid);

            _chartPopupMenusView = this;
            _overlayLayout = overlayLayout;
            _overflowMenuView = overflowMenuView;
            _chartPreferencesView = chartPreferencesView;
            _chartSettingsView = chartSettingsView;
            _annotationsView = annotationsView;
            _annotationsViewGridClip = annotationsViewGridClip;
            _arrangementsView = arrangementsView;
            _arrangementsViewClip = arrangementsViewClip;
            _annotationToolSettingsView = annotationToolSettingsView;
            _songsPopupLayout = songsPopupLayout;
            _songsListView = songsListView;
            _songArrangementPopupLayout = songArrangementPopupLayout;
        }
    }
}
