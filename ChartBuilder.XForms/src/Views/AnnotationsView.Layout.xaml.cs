/*
 * Builds the annotations panel in code as a five-row grid: a header with cancel, title and edit
 * buttons, a separator, create-new and save-as-new action rows, a pull-to-refresh annotation list,
 * and a phone-only menu bar. Controls bind to view-model commands and flags by name.
 */
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    public partial class AnnotationsView : Grid
    {
        private AnnotationsView _annotationsView;
        private StackLayout _annotationList;

        private void InitializeComponent()
        {
            _annotationsView = this;
            StyleId = "_annotationsView";
            NameScope.SetNameScope(this, new NameScope());
            NameScope.GetNameScope(this).RegisterName("_annotationsView", this);

            ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Auto }
            };
            RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = new GridLength(1) },
                new RowDefinition { Height = new GridLength(132) },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto }
            };
            RowSpacing = 0;
            WidthRequest = Device.Idiom == TargetIdiom.Phone ? -1d : 400d;

            var secondaryButtonStyle = new Style(typeof(Button));
            secondaryButtonStyle.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Color.Transparent });
            secondaryButtonStyle.Setters.Add(new Setter { Property = Button.FontFamilyProperty, Value = "BoldFont" });
            secondaryButtonStyle.Setters.Add(new Setter { Property = Button.FontSizeProperty, Value = 16d });
            secondaryButtonStyle.Setters.Add(new Setter { Property = Button.TextColorProperty, Value = FindStaticResource("AccentColor") });
            secondaryButtonStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            Resources.Add("SecondaryButton", secondaryButtonStyle);

            var editableTemplate = new DataTemplate(CreateAnnotationItemView);
            Resources.Add("EditableTemplate", editableTemplate);

            var uneditableTemplate = CreateAnnotationRowTemplate();
            Resources.Add("UnEditableTemplate", uneditableTemplate);

            var itemTemplateSelector = new ItemTemplateSelector
            {
                EditableTemplate = editableTemplate,
                UneditableTemplate = uneditableTemplate
            };
            Resources.Add("ItemTemplateSelector", itemTemplateSelector);

            var backgroundTap = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            backgroundTap.Tapped += AnnotationsViewBackgroundTapped;
            GestureRecognizers.Add(backgroundTap);

            var cancelButton = new Button();
            cancelButton.Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(16, 0, 0, 0) : new Thickness(0);
            cancelButton.Clicked += Cancel_Button_Clicked;
            cancelButton.SetBinding(Button.CommandProperty, "CloseAnnotationSelectionCommand");
            cancelButton.Style = secondaryButtonStyle;
            cancelButton.Text = Translate("CancelText");
            cancelButton.VerticalOptions = LayoutOptions.Center;
            Children.Add(cancelButton);

            var titleLabel = new Label();
            Grid.SetColumnSpan(titleLabel, 3);
            titleLabel.Margin = new Thickness(0, 25, 0, 25);
            titleLabel.HorizontalOptions = LayoutOptions.Center;
            titleLabel.Style = (Style)FindStaticResource("TitleLabelStyle");
            titleLabel.Text = Translate("MyAnnotationsText");
            titleLabel.VerticalOptions = LayoutOptions.Center;
            Children.Add(titleLabel);

            var editButton = new Button();
            Grid.SetColumn(editButton, 2);
            editButton.Padding = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 16, 0) : new Thickness(0);
            editButton.Clicked += Button_ToggleEditAnnotations_Clicked;
            editButton.SetBinding(Button.CommandProperty, "ToggleEditAnnotationsCommand");
            editButton.Style = secondaryButtonStyle;
            editButton.Text = Translate("EditText");
            editButton.VerticalOptions = LayoutOptions.Center;
            var editingTrigger = new DataTrigger(typeof(Button))
            {
                Binding = new Binding("IsEditing"),
                Value = "True"
            };
            editingTrigger.Setters.Add(new Setter { Property = Button.TextProperty, Value = Translate("DoneText") });
            editButton.Triggers.Add(editingTrigger);
            Children.Add(editButton);

            var headerSeparator = new BoxView();
            Grid.SetRow(headerSeparator, 1);
            Grid.SetColumnSpan(headerSeparator, 3);
            headerSeparator.SetDynamicResource(VisualElement.BackgroundColorProperty, "SeparatorColor");
            Children.Add(headerSeparator);

            var actionsGrid = new Grid();
            Grid.SetRow(actionsGrid, 2);
            Grid.SetColumnSpan(actionsGrid, 3);
            actionsGrid.Padding = new Thickness(16, 16);
            actionsGrid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = new GridLength(66) }
            };
            actionsGrid.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(50) },
                new RowDefinition { Height = new GridLength(50) }
            };
            actionsGrid.RowSpacing = 0;

            var actionsFrame = new Frame();
            Grid.SetRowSpan(actionsFrame, 2);
            Grid.SetColumnSpan(actionsFrame, 2);
            actionsFrame.SetDynamicResource(VisualElement.BackgroundColorProperty, "DropdownButtonColor");
            actionsFrame.CornerRadius = 8f;
            actionsFrame.HasShadow = false;
            actionsGrid.Children.Add(actionsFrame);

            var createNewLabel = new Label();
            createNewLabel.Padding = new Thickness(16, 0, 0, 0);
            createNewLabel.FontSize = 16;
            createNewLabel.Text = Translate("CreateNewAnnotationText");
            createNewLabel.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");
            createNewLabel.VerticalOptions = LayoutOptions.Fill;
            createNewLabel.VerticalTextAlignment = TextAlignment.Center;
            actionsGrid.Children.Add(createNewLabel);

            var createNewArrow = new CustomSvgImage();
            Grid.SetColumn(createNewArrow, 1);
            createNewArrow.HeightRequest = 18;
            createNewArrow.HorizontalOptions = LayoutOptions.Center;
            createNewArrow.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsCreatingNew", converter: (IValueConverter)FindStaticResource("bib")));
            createNewArrow.Source = LoadImage("disclosureArrow.svg");
            createNewArrow.VerticalOptions = LayoutOptions.Center;
            createNewArrow.WidthRequest = 10;
            actionsGrid.Children.Add(createNewArrow);

            var createNewIndicator = new ActivityIndicator();
            Grid.SetColumn(createNewIndicator, 1);
            createNewIndicator.IsRunning = true;
            createNewIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsCreatingNew");
            createNewIndicator.VerticalOptions = LayoutOptions.Center;
            actionsGrid.Children.Add(createNewIndicator);

            var createNewTapArea = new ContentView();
            Grid.SetColumnSpan(createNewTapArea, 2);
            var createNewTap = new TapGestureRecognizer();
            createNewTap.SetBinding(TapGestureRecognizer.CommandProperty, "CreateAnnotationCommand");
            createNewTapArea.GestureRecognizers.Add(createNewTap);
            actionsGrid.Children.Add(createNewTapArea);

            var actionsSeparator = new BoxView();
            Grid.SetColumnSpan(actionsSeparator, 2);
            actionsSeparator.SetDynamicResource(VisualElement.BackgroundColorProperty, "SeparatorColor");
            actionsSeparator.HeightRequest = 1;
            actionsSeparator.VerticalOptions = LayoutOptions.End;
            actionsGrid.Children.Add(actionsSeparator);

            var saveAsNewLabel = new Label();
            Grid.SetRow(saveAsNewLabel, 1);
            saveAsNewLabel.Padding = new Thickness(16, 0, 0, 0);
            saveAsNewLabel.FontSize = 16;
            saveAsNewLabel.Text = Translate("SaveAsNewText");
            saveAsNewLabel.SetDynamicResource(Label.TextColorProperty, "LabelTextColor");
            saveAsNewLabel.VerticalOptions = LayoutOptions.Fill;
            saveAsNewLabel.VerticalTextAlignment = TextAlignment.Center;
            actionsGrid.Children.Add(saveAsNewLabel);

            var saveAsNewArrow = new CustomSvgImage();
            Grid.SetRow(saveAsNewArrow, 1);
            Grid.SetColumn(saveAsNewArrow, 1);
            saveAsNewArrow.HeightRequest = 18;
            saveAsNewArrow.HorizontalOptions = LayoutOptions.Center;
            saveAsNewArrow.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSavingAsNewToCloud", converter: (IValueConverter)FindStaticResource("bib")));
            saveAsNewArrow.Source = LoadImage("disclosureArrow.svg");
            saveAsNewArrow.VerticalOptions = LayoutOptions.Center;
            saveAsNewArrow.WidthRequest = 10;
            actionsGrid.Children.Add(saveAsNewArrow);

            var saveAsNewIndicator = new ActivityIndicator();
            Grid.SetRow(saveAsNewIndicator, 1);
            Grid.SetColumn(saveAsNewIndicator, 1);
            saveAsNewIndicator.IsRunning = true;
            saveAsNewIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsSavingAsNewToCloud");
            saveAsNewIndicator.VerticalOptions = LayoutOptions.Center;
            actionsGrid.Children.Add(saveAsNewIndicator);

            var saveAsNewTapArea = new ContentView();
            Grid.SetRow(saveAsNewTapArea, 1);
            Grid.SetColumnSpan(saveAsNewTapArea, 2);
            var saveAsNewTap = new TapGestureRecognizer();
            saveAsNewTap.SetBinding(TapGestureRecognizer.CommandProperty, "SaveAsNewCommand");
            saveAsNewTapArea.GestureRecognizers.Add(saveAsNewTap);
            actionsGrid.Children.Add(saveAsNewTapArea);

            Children.Add(actionsGrid);

            var refreshView = new RefreshView();
            Grid.SetRow(refreshView, 3);
            Grid.SetColumnSpan(refreshView, 3);
            refreshView.SetBinding(RefreshView.CommandProperty, "RefreshAnnotationsCommand");
            refreshView.CommandParameter = false;
            refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsRefreshingAnnotations", BindingMode.OneWay));

            var scrollView = new ScrollView();
            scrollView.VerticalScrollBarVisibility = ScrollBarVisibility.Never;

            _annotationList = new StackLayout();
            _annotationList.StyleId = "_annotationList";
            BindableLayout.SetItemTemplateSelector(_annotationList, itemTemplateSelector);
            _annotationList.SetBinding(BindableLayout.ItemsSourceProperty, "AnnotationOptions");
            _annotationList.Spacing = 0;

            scrollView.Content = _annotationList;
            refreshView.Content = scrollView;
            Children.Add(refreshView);

            var menuGrid = new Grid();
            Grid.SetRow(menuGrid, 4);
            menuGrid.SetDynamicResource(VisualElement.BackgroundColorProperty, "MenuBackgroundColor");
            menuGrid.HeightRequest = 60;
            menuGrid.IsVisible = Device.Idiom == TargetIdiom.Phone;
            Children.Add(menuGrid);
        }

        private object FindStaticResource(string key)
        {
            // Local resources are checked before application-wide ones, so a local key hides an
            // application key of the same name. A key found in neither gives null.
            if (Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        private static string Translate(string key)
        {
            return (string)new TranslateExtension { Text = key }.ProvideValue(null);
        }

        private static ImageSource LoadImage(string source)
        {
            return (ImageSource)new ImageSourceExtension { Source = source }.ProvideValue(null);
        }
    }
}
