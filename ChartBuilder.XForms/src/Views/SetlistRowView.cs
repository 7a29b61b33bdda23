/*
 * Builds a setlist row in code: a framed two-row grid whose header holds album art, the title,
 * phone-only details, a menu and an offline icon, and whose footer holds the pinned state or date,
 * tablet-only details and team members. Markup extensions are resolved by hand through
 * ProvideValueFor, and converters are fetched from application resources by key.
 */
using System;
using System.Reflection;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Converters;
using ChartBuilder.XForms.Extensions;

namespace ChartBuilder.XForms.Views
{
    public partial class SetlistRowView
    {
        private SetlistRowView _setlistRowView;

        /// <summary>
        /// The phone or tablet layout is chosen once, when the row is built.
        /// </summary>
        private void InitializeComponent()
        {
            bool isPhone = Device.Idiom == TargetIdiom.Phone;

            var frame = new Frame();
            var rowGrid = new Grid();
            var headerGrid = new Grid();
            var footerGrid = new Grid();

            _setlistRowView = this;
            BackgroundColor = Color.Transparent;

            frame.Margin = new Thickness(12, 5, 12, 10);
            frame.Padding = new Thickness(0);
            frame.SetDynamicResource(ShadowEffect.ColorProperty, "DropShadowColor");
            frame.SetValue(ShadowEffect.OffsetYProperty, 5d);
            frame.SetValue(ShadowEffect.OpacityProperty, Device.RuntimePlatform == Device.Android ? 0.5 : 0.1);
            frame.SetValue(ShadowEffect.RadiusProperty, 6d);
            frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "TouchItemBackgroundColor");
            frame.CornerRadius = 10f;
            frame.HasShadow = false;

            // Resources
            var songDetailStyle = new Style(typeof(Label));
            songDetailStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("LabelText2Color") });
            songDetailStyle.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.Center });
            songDetailStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 16d });
            songDetailStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            rowGrid.Resources.Add("songDetail", songDetailStyle);

            var iconStyle = new Style(typeof(CustomSvgImage));
            iconStyle.Setters.Add(new Setter { Property = VisualElement.HeightRequestProperty, Value = 20d });
            iconStyle.Setters.Add(new Setter { Property = VisualElement.WidthRequestProperty, Value = 20d });
            iconStyle.Setters.Add(new Setter { Property = CustomSvgImage.FillColorProperty, Value = new DynamicResource("LabelText2Color") });
            iconStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            iconStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(15, 0, 0, 0) });
            rowGrid.Resources.Add(iconStyle);

            var teamMemberTemplate = new DataTemplate(LoadTeamMemberTemplate);
            rowGrid.Resources.Add("teamMemberTemplate", teamMemberTemplate);

            var moreTeamMemberTemplate = new DataTemplate(() => new TeamMemberTemplate().LoadDataTemplate());
            rowGrid.Resources.Add("moreTeamMemberTemplate", moreTeamMemberTemplate);

            var teamMemberTemplateSelector = new SetlistTeamMemberTemplateSelector();
            teamMemberTemplateSelector.MoreTeamMembersTemplate = moreTeamMemberTemplate;
            teamMemberTemplateSelector.TeamMemberTemplate = teamMemberTemplate;
            rowGrid.Resources.Add("teamMemberDataTemplateSelector", teamMemberTemplateSelector);

            rowGrid.RowDefinitions.Add(new RowDefinition { Height = 90 });
            rowGrid.RowDefinitions.Add(new RowDefinition { Height = 55 });

            // Header: artwork, title, details, menu, status
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            var albumArt = new AlbumArtCollageView();
            albumArt.Margin = new Thickness(16);
            albumArt.SetValue(AlbumArtCollageView.CornerRadiusProperty, 3f);
            albumArt.HorizontalOptions = LayoutOptions.Center;
            albumArt.Size = 60d;
            headerGrid.Children.Add(albumArt);

            var titleStack = new StackLayout();
            Grid.SetColumn(titleStack, 1);
            titleStack.VerticalOptions = LayoutOptions.Center;

            var titleLabel = new Label();
            titleLabel.Margin = new Thickness(0, 0, 40, 0);
            titleLabel.FontFamily = "BoldFont";
            titleLabel.FontSize = isPhone ? 20d : 28d;
            titleLabel.LineBreakMode = LineBreakMode.TailTruncation;
            titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
            titleLabel.VerticalTextAlignment = TextAlignment.Center;
            titleStack.Children.Add(titleLabel);

            var phoneDetails = new StackLayout();
            phoneDetails.IsVisible = isPhone;
            phoneDetails.Orientation = StackOrientation.Horizontal;

            var songCountIcon = new CustomSvgImage();
            songCountIcon.Margin = new Thickness(0);
            songCountIcon.IsVisible = (bool)ProvideValueFor(
                new OnScreenSizeExtension { ScreenSizeValue = "false", DefaultValue = "true", ScreenSizeBreakPoint = Breakpoint.ExtraSmall },
                songCountIcon, VisualElement.IsVisibleProperty);
            songCountIcon.Source = SvgSource("note.svg", songCountIcon);
            phoneDetails.Children.Add(songCountIcon);

            var songCountLabel = new Label();
            songCountLabel.IsVisible = (bool)ProvideValueFor(
                new OnScreenSizeExtension { ScreenSizeValue = "false", DefaultValue = "true", ScreenSizeBreakPoint = Breakpoint.ExtraSmall },
                songCountLabel, VisualElement.IsVisibleProperty);
            songCountLabel.Style = songDetailStyle;
            songCountLabel.SetBinding(Label.TextProperty, new Binding("SongCount", converter: ResourceConverter("scdt")));
            phoneDetails.Children.Add(songCountLabel);

            var durationIcon = new CustomSvgImage();
            durationIcon.Margin = (Thickness)ProvideValueFor(
                new OnScreenSizeExtension { ScreenSizeValue = "0", DefaultValue = "5,0,0,0", ScreenSizeBreakPoint = Breakpoint.ExtraSmall },
                durationIcon, View.MarginProperty);
            durationIcon.Source = SvgSource("time.svg", durationIcon);
            phoneDetails.Children.Add(durationIcon);

            var durationLabel = new Label();
            durationLabel.Style = songDetailStyle;
            durationLabel.SetBinding(Label.TextProperty, new Binding("Duration", converter: ResourceConverter("sd"), stringFormat: "{0}"));
            phoneDetails.Children.Add(durationLabel);

            var playbackSyncIcon = new CustomSvgImage();
            playbackSyncIcon.SetDynamicResource(CustomSvgImage.FillColorProperty, "AccentColor");
            playbackSyncIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSyncedToPlayback"));
            playbackSyncIcon.Source = SvgSource("playbackSync.svg", playbackSyncIcon);
            phoneDetails.Children.Add(playbackSyncIcon);

            titleStack.Children.Add(phoneDetails);
            headerGrid.Children.Add(titleStack);

            var menuGrid = new Grid();
            Grid.SetColumn(menuGrid, 1);
            menuGrid.Padding = new Thickness(16, 0, 3, 16);
            menuGrid.HorizontalOptions = LayoutOptions.End;
            menuGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsMenuVisible", source: this));
            menuGrid.VerticalOptions = LayoutOptions.Start;
            var menuTap = new TapGestureRecognizer();
            menuTap.Tapped += Menu_Tapped;
            menuGrid.GestureRecognizers.Add(menuTap);

            var menuIcon = new CustomSvgImage();
            menuIcon.Margin = isPhone ? new Thickness(0, 12, 18, 0) : new Thickness(0, 13, 21, 0);
            menuIcon.SetDynamicResource(CustomSvgImage.FillColorProperty, "LabelTextColor");
            menuIcon.HeightRequest = 14;
            menuIcon.Source = SvgSource("more.svg", menuIcon);
            menuIcon.VerticalOptions = LayoutOptions.Start;
            menuIcon.WidthRequest = 14;
            menuGrid.Children.Add(menuIcon);
            headerGrid.Children.Add(menuGrid);

            var offlineGrid = new Grid();
            Grid.SetColumn(offlineGrid, 1);
            offlineGrid.Margin = isPhone ? new Thickness(16, 29, 18, 16) : new Thickness(16, 45, 21, 16);
            offlineGrid.HorizontalOptions = LayoutOptions.End;
            offlineGrid.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsDemoSetlist", converter: ResourceConverter("bib")));
            offlineGrid.VerticalOptions = LayoutOptions.Start;

            var offlineIcon = new CustomSvgImage();
            offlineIcon.SetDynamicResource(CustomSvgImage.FillColorProperty, "LabelTextColor");
            offlineIcon.HeightRequest = 18;
            offlineIcon.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, new Binding("IsSetlistOffline", converter: ResourceConverter("offlineconverter")));
            offlineIcon.VerticalOptions = LayoutOptions.Start;
            offlineIcon.WidthRequest = 18;
            offlineGrid.Children.Add(offlineIcon);
            headerGrid.Children.Add(offlineGrid);

            var separator = new BoxView();
            Grid.SetColumnSpan(separator, 2);
            separator.Margin = new Thickness(16, 0, 16, 0);
            separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "SeparatorColor");
            separator.HeightRequest = 1;
            separator.HorizontalOptions = LayoutOptions.Fill;
            separator.VerticalOptions = LayoutOptions.End;
            headerGrid.Children.Add(separator);

            rowGrid.Children.Add(headerGrid);

            // Footer: pinned state, date, tablet details, team members
            Grid.SetRow(footerGrid, 1);
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            footerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var detailsStack = new StackLayout();
            detailsStack.Orientation = StackOrientation.Horizontal;

            var pinnedStack = new StackLayout();
            pinnedStack.Margin = new Thickness(15, 0, 0, 0);
            pinnedStack.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPinned"));
            pinnedStack.Orientation = StackOrientation.Horizontal;

            var pinIcon = new CustomSvgImage();
            pinIcon.Margin = new Thickness(0);
            pinIcon.CacheType = FFImageLoading.Cache.CacheType.Memory;
            pinIcon.SetDynamicResource(CustomSvgImage.FillColorProperty, "LabelText2Color");
            pinIcon.HeightRequest = 16;
            pinIcon.Source = SvgSource("pin2.svg", pinIcon);
            pinIcon.WidthRequest = 16;
            pinnedStack.Children.Add(pinIcon);

            var pinnedLabel = new Label();
            pinnedLabel.Style = songDetailStyle;
            pinnedLabel.Text = (string)ProvideValueFor(new TranslateExtension { Text = "PinnedText" }, pinnedLabel, Label.TextProperty);
            pinnedLabel.SetDynamicResource(Label.TextColorProperty, "LabelText2Color");
            pinnedStack.Children.Add(pinnedLabel);
            detailsStack.Children.Add(pinnedStack);

            var dateIcon = new CustomSvgImage();
            dateIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPinned", converter: ResourceConverter("bib")));
            dateIcon.Source = SvgSource("date.svg", dateIcon);
            detailsStack.Children.Add(dateIcon);

            var dateLabel = new Label();
            dateLabel.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsPinned", converter: ResourceConverter("bib")));
            dateLabel.Style = songDetailStyle;
            var dateFormat = (string)ProvideValueFor(
                new OnScreenSizeExtension { ScreenSizeValue = "{0:d}", DefaultValue = "{0:D}", ScreenSizeBreakPoint = Breakpoint.Small },
                dateLabel, typeof(BindingBase).GetRuntimeProperty("StringFormat"));
            dateLabel.SetBinding(Label.TextProperty, new Binding("SetlistDate", stringFormat: dateFormat));
            detailsStack.Children.Add(dateLabel);

            var tabletDetails = new StackLayout();
            tabletDetails.IsVisible = !isPhone;
            tabletDetails.Orientation = StackOrientation.Horizontal;

            var tabletSongCountIcon = new CustomSvgImage();
            tabletSongCountIcon.Source = SvgSource("note.svg", tabletSongCountIcon);
            tabletDetails.Children.Add(tabletSongCountIcon);

            var tabletSongCountLabel = new Label();
            tabletSongCountLabel.Style = songDetailStyle;
            tabletSongCountLabel.SetBinding(Label.TextProperty, new Binding("SongCount", converter: ResourceConverter("scdt")));
            tabletDetails.Children.Add(tabletSongCountLabel);

            var tabletDurationIcon = new CustomSvgImage();
            tabletDurationIcon.Source = SvgSource("time.svg", tabletDurationIcon);
            tabletDetails.Children.Add(tabletDurationIcon);

            var tabletDurationLabel = new Label();
            tabletDurationLabel.Style = songDetailStyle;
            tabletDurationLabel.SetBinding(Label.TextProperty, new Binding("Duration", converter: ResourceConverter("sd")));
            tabletDetails.Children.Add(tabletDurationLabel);
            detailsStack.Children.Add(tabletDetails);

            var tabletSyncGrid = new Grid();
            tabletSyncGrid.IsVisible = !isPhone;

            var tabletPlaybackSyncIcon = new CustomSvgImage();
            tabletPlaybackSyncIcon.SetDynamicResource(CustomSvgImage.FillColorProperty, "AccentColor");
            tabletPlaybackSyncIcon.HeightRequest = 25;
            tabletPlaybackSyncIcon.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSyncedToPlayback"));
            tabletPlaybackSyncIcon.Source = SvgSource("playbackSync.svg", tabletPlaybackSyncIcon);
            tabletPlaybackSyncIcon.WidthRequest = 25;
            tabletSyncGrid.Children.Add(tabletPlaybackSyncIcon);
            detailsStack.Children.Add(tabletSyncGrid);

            footerGrid.Children.Add(detailsStack);

            var teamMembersStack = new StackLayout();
            Grid.SetColumn(teamMembersStack, 1);
            teamMembersStack.Margin = new Thickness(0, 0, 16, 0);
            BindableLayout.SetItemTemplateSelector(teamMembersStack, teamMemberTemplateSelector);
            teamMembersStack.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("TeamMembers"));
            teamMembersStack.FlowDirection = FlowDirection.RightToLeft;
            teamMembersStack.Orientation = StackOrientation.Horizontal;
            footerGrid.Children.Add(teamMembersStack);

            rowGrid.Children.Add(footerGrid);

            frame.Content = rowGrid;
            Content = frame;
        }

        private ImageSource SvgSource(string fileName, CustomSvgImage image)
        {
            return (ImageSource)ProvideValueFor(new ImageSourceExtension { Source = fileName }, image, FFImageLoading.Forms.CachedImage.SourceProperty);
        }

        /// <summary>
        /// Registers the target and this view as the value target, so the extension resolves as if
        /// it were written in markup.
        /// </summary>
        private object ProvideValueFor(IMarkupExtension extension, object target, object property)
        {
            var serviceProvider = new Xamarin.Forms.Xaml.Internals.XamlServiceProvider();
            serviceProvider.Add(typeof(IProvideValueTarget),
                new Xamarin.Forms.Xaml.Internals.SimpleValueTargetProvider(new object[] { target, this }, property, NameScope.GetNameScope(this)));
            return extension.ProvideValue(serviceProvider);
        }

        private static IValueConverter ResourceConverter(string key)
        {
            // The cast fails if the resource stored under the key is not a converter.
            return (IValueConverter)Application.Current.Resources[key];
        }
    }
}
