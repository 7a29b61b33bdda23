/*
 * Builds the arrangements panel in code as a five-row grid: a header with cancel, title and an
 * edit toggle, a separator, a card of three cloud actions, a pull-to-refresh list of arrangements,
 * and a footer shown only on phones. Shared resources are registered before any child is created,
 * because the buttons and the list read them back. The static helpers below turn translation keys,
 * image names and binding paths into values for the controls.
 */
using ChartBuilder.Core.Utility;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Ioc;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using TranslateExtension = ChartBuilder.XForms.Extensions.TranslateExtension;
using Xamarin.Essentials;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.XForms.Views
{
    public partial class ArrangementsView : Grid
    {
        private ArrangementsView _arrangementsView;
        private StackLayout _arrangementsList;

        /// <summary>
        /// Sets root to this view before loading; the DataTemplate factory runs once for each list
        /// item.
        /// </summary>
        private object LoadEditableTemplate() => new EditableArrangementTemplate { root = this }.LoadDataTemplate();

        private object LoadUneditableTemplate() => CreateArrangementRowTemplate().CreateContent();

        /// <summary>
        /// Fixed row heights are 1 for the separator and 185 for the cloud card, which holds three
        /// 50-high rows plus 16 padding top and bottom (150 + 32 = 182).
        /// </summary>
        private void InitializeComponent()
        {
            _arrangementsView = this;
            NameScope.SetNameScope(this, new NameScope());
            NameScope.GetNameScope(this).RegisterName("_arrangementsView", this);

            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(1) });
            RowDefinitions.Add(new RowDefinition { Height = new GridLength(185) });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            RowSpacing = 0;
            WidthRequest = Device.Idiom == TargetIdiom.Phone ? -1 : 400;

            var secondaryButton = new Style(typeof(Button));
            secondaryButton.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            secondaryButton.Setters.Add(new Setter { Property = Button.FontFamilyProperty, Value = "BoldFont" });
            secondaryButton.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 16d });
            secondaryButton.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = FindStaticResource("AccentColor") });
            secondaryButton.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            Resources.Add("SecondaryButton", secondaryButton);

            var editableTemplate = new DataTemplate(LoadEditableTemplate);
            Resources.Add("EditableTemplate", editableTemplate);

            var uneditableTemplate = new DataTemplate(LoadUneditableTemplate);
            Resources.Add("UnEditableTemplate", uneditableTemplate);

            var itemsTemplateSelector = new ItemTemplateSelector
            {
                EditableTemplate = editableTemplate,
                UneditableTemplate = uneditableTemplate
            };
            Resources.Add("ItemsTemplateSelector", itemsTemplateSelector);

            var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += ArrangementsViewBackgroundTapped;
            GestureRecognizers.Add(backgroundTap);

            var cancelButton = new Button
            {
                Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(16, 0, 0, 0) : new Thickness(),
                Style = secondaryButton,
                Text = Translate("CancelText"),
                VerticalOptions = LayoutOptions.Center
            };
            cancelButton.Clicked += Cancel_Button_Clicked;
            cancelButton.SetBinding(Button.CommandProperty, "CloseArrangementSelectionCommand");
            Children.Add(cancelButton);

            var titleLabel = new Label
            {
                Margin = new Thickness(0, 25, 0, 25),
                HorizontalOptions = LayoutOptions.Center,
                Style = (Style)FindStaticResource("TitleLabelStyle"),
                Text = Translate("MyArrangementsText"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumnSpan(titleLabel, 3);
            Children.Add(titleLabel);

            var editButton = new Button
            {
                Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 16, 0) : new Thickness(),
                Style = secondaryButton,
                Text = Translate("EditText"),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(editButton, 2);
            editButton.Clicked += Button_ToggleEditArrangements_Clicked;
            editButton.SetBinding(Button.CommandProperty, "ToggleEditArrangementsCommand");
            var editingTrigger = new DataTrigger(typeof(Button)) { Binding = new Binding("IsEditing"), Value = "True" };
            editingTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = Translate("DoneText") });
            editButton.Triggers.Add(editingTrigger);
            Children.Add(editButton);

            var headerSeparator = new BoxView();
            Grid.SetRow(headerSeparator, 1);
            Grid.SetColumnSpan(headerSeparator, 3);
            headerSeparator.SetDynamicResource(VisualElement.BackgroundColorProperty, "SeparatorColor");
            Children.Add(headerSeparator);

            var cloudGrid = new Grid
            {
                Padding = new Thickness(16, 16),
                RowSpacing = 0
            };
            cloudGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            cloudGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(66) });
            cloudGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            cloudGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            cloudGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            Grid.SetRow(cloudGrid, 2);
            Grid.SetColumnSpan(cloudGrid, 3);

            var cloudFrame = new Frame { CornerRadius = 8, HasShadow = false };
            Grid.SetRowSpan(cloudFrame, 3);
            Grid.SetColumnSpan(cloudFrame, 2);
            cloudFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "DropdownButtonColor");
            cloudGrid.Children.Add(cloudFrame);

            // Restore from cloud
            var restoreLabel = CreateActionLabel("RestoreFromCloudText");
            restoreLabel.Triggers.Add(CreateDimmedTrigger("IsDemoMode"));
            var updateTrigger = new DataTrigger(typeof(Label)) { Binding = new Binding("IsArrangementUpdateAvailable"), Value = "true" };
            updateTrigger.Setters.Add(new Setter { Property = Label.TextProperty, Value = Translate("UpdateAvailableTitleText") });
            restoreLabel.Triggers.Add(updateTrigger);
            cloudGrid.Children.Add(restoreLabel);

            var restoreArrow = CreateDisclosureArrow();
            Grid.SetColumn(restoreArrow, 1);
            cloudGrid.Children.Add(restoreArrow);

            var restoreArea = new ContentView();
            Grid.SetColumnSpan(restoreArea, 2);
            var restoreTap = new TapGestureRecognizer();
            restoreTap.SetBinding(TapGestureRecognizer.CommandProperty, "RestoreArrangementCommand");
            restoreArea.GestureRecognizers.Add(restoreTap);
            cloudGrid.Children.Add(restoreArea);

            var restoreSeparator = CreateSeparator();
            Grid.SetColumnSpan(restoreSeparator, 2);
            cloudGrid.Children.Add(restoreSeparator);

            // Save to cloud
            var saveLabel = CreateActionLabel("SaveToCloudText");
            Grid.SetRow(saveLabel, 1);
            saveLabel.Triggers.Add(CreateDimmedTrigger("IsSaveToCloudDisabled"));
            cloudGrid.Children.Add(saveLabel);

            var saveArrow = CreateDisclosureArrow();
            Grid.SetRow(saveArrow, 1);
            Grid.SetColumn(saveArrow, 1);
            saveArrow.SetBinding(VisualElement.IsVisibleProperty, "IsSavingToCloud", converter: (IValueConverter)FindStaticResource("bib"));
            var savedTrigger = new DataTrigger(typeof(Controls.CustomSvgImage)) { Binding = new Binding("DidSaveToCloud"), Value = "True" };
            savedTrigger.Setters.Add(new Setter { Property = FFImageLoading.Forms.CachedImage.SourceProperty, Value = LoadImage("addedCheckmark.svg") });
            saveArrow.Triggers.Add(savedTrigger);
            cloudGrid.Children.Add(saveArrow);

            var savingIndicator = new ActivityIndicator { VerticalOptions = LayoutOptions.Center };
            Grid.SetRow(savingIndicator, 1);
            Grid.SetColumn(savingIndicator, 1);
            savingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsSavingToCloud");
            savingIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsSavingToCloud");
            cloudGrid.Children.Add(savingIndicator);

            var saveArea = new ContentView();
            Grid.SetRow(saveArea, 1);
            Grid.SetColumnSpan(saveArea, 2);
            var saveTap = new TapGestureRecognizer();
            saveTap.SetBinding(TapGestureRecognizer.CommandProperty, CreateChartBinding("SaveNamedArrangementCommand"));
            saveArea.GestureRecognizers.Add(saveTap);
            cloudGrid.Children.Add(saveArea);

            var saveSeparator = CreateSeparator();
            Grid.SetRow(saveSeparator, 1);
            Grid.SetColumnSpan(saveSeparator, 2);
            cloudGrid.Children.Add(saveSeparator);

            // Save as new
            var saveAsNewLabel = CreateActionLabel("SaveAsNewText");
            Grid.SetRow(saveAsNewLabel, 2);
            saveAsNewLabel.Triggers.Add(CreateDimmedTrigger("IsSaveAsNewDisabled"));
            cloudGrid.Children.Add(saveAsNewLabel);

            var saveAsNewArrow = CreateDisclosureArrow();
            Grid.SetRow(saveAsNewArrow, 2);
            Grid.SetColumn(saveAsNewArrow, 1);
            cloudGrid.Children.Add(saveAsNewArrow);

            var saveAsNewArea = new ContentView();
            Grid.SetRow(saveAsNewArea, 2);
            Grid.SetColumnSpan(saveAsNewArea, 2);
            var saveAsNewTap = new TapGestureRecognizer();
            saveAsNewTap.SetBinding(TapGestureRecognizer.CommandProperty, CreateChartBinding("SaveArrangementAsNewCommand"));
            saveAsNewArea.GestureRecognizers.Add(saveAsNewTap);
            cloudGrid.Children.Add(saveAsNewArea);

            Children.Add(cloudGrid);

            var arrangementsList = new StackLayout { Spacing = 0 };
            BindableLayout.SetItemTemplateSelector(arrangementsList, itemsTemplateSelector);
            arrangementsList.SetBinding(BindableLayout.ItemsSourceProperty, "ArrangementOptions");
            _arrangementsList = arrangementsList;

            var scrollView = new ScrollView
            {
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Content = arrangementsList
            };

            var refreshView = new RefreshView { Content = scrollView };
            Grid.SetRow(refreshView, 3);
            Grid.SetColumnSpan(refreshView, 3);
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshArrangementsCommand");
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, "IsRefreshingArrangements", BindingMode.OneWay);
            Children.Add(refreshView);

            var footer = new Grid
            {
                HeightRequest = 60,
                IsVisible = Device.Idiom == TargetIdiom.Phone
            };
            Grid.SetRow(footer, 4);
            footer.SetDynamicResource(VisualElement.BackgroundColorProperty, "MenuBackgroundColor");
            Children.Add(footer);
        }

        private object FindStaticResource(string key)
        {
            // Local resources win; otherwise the application dictionary is indexed, which throws
            // for an unknown key.
            if (Resources.TryGetValue(key, out var value))
                return value;

            return Application.Current.Resources[key];
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static ImageSource LoadImage(string source)
        {
            return (ImageSource)new ImageSourceExtension { Source = source }.ProvideValue(null);
        }

        private static Binding CreateChartBinding(string path)
        {
            // Resolves against the nearest ancestor whose BindingContext is a ChartViewModelBase,
            // so the save commands come from that model rather than this view's own context.
            return new Binding(path, source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ViewModels.ChartViewModelBase)));
        }

        private static Label CreateActionLabel(string textKey)
        {
            var label = new Label
            {
                Padding = new Thickness(16, 0, 0, 0),
                FontSize = 16,
                Text = Translate(textKey),
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Center
            };
            label.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");
            return label;
        }

        private static DataTrigger CreateDimmedTrigger(string path)
        {
            var trigger = new DataTrigger(typeof(Label)) { Binding = new Binding(path), Value = "True" };
            // A dynamic resource, so the dimmed colour follows theme changes while the bound flag
            // equals "True".
            trigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = new Xamarin.Forms.Internals.DynamicResource("LabelText2Color") });
            return trigger;
        }

        private static Controls.CustomSvgImage CreateDisclosureArrow()
        {
            var arrow = new Controls.CustomSvgImage
            {
                HeightRequest = 18,
                HorizontalOptions = LayoutOptions.Center,
                Source = LoadImage("disclosureArrow.svg"),
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 10
            };
            arrow.SetDynamicResource(Controls.CustomSvgImage.FillColorProperty, "LabelText2Color");
            return arrow;
        }

        private static BoxView CreateSeparator()
        {
            var separator = new BoxView
            {
                HeightRequest = 1,
                VerticalOptions = LayoutOptions.End
            };
            separator.SetDynamicResource(VisualElement.BackgroundColorProperty, "SeparatorColor");
            return separator;
        }
    }
}
