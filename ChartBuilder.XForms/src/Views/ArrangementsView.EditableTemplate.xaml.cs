/*
 * Builds, in code, the swipeable row used as an item template for the editable arrangements list.
 * LoadDataTemplate creates a SwipeView whose right swipe item holds a remove icon and a translated
 * label, with an EditableItemRowView as its content. Most bindings use the element named
 * "_arrangementsView" as their source, so each row follows the page's view model rather than its
 * own item. FindResource resolves colors and converters by walking up from root to the application
 * resources. root must be assigned before LoadDataTemplate is called, because both methods
 * dereference it.
 */
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Extensions;
using FFImageLoading.Svg.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    public partial class ArrangementsView : Grid
    {
        private sealed partial class EditableArrangementTemplate
        {
            /// <summary>
            /// Owning view; its event handlers, named elements and resource chain are shared by
            /// every row this template creates.
            /// </summary>
            internal ArrangementsView root;

            internal object LoadDataTemplate()
            {
                // Binding paths below begin with "BindingContext." to reach this element's view
                // model, not the row's own item.
                object arrangementsView = root.FindByName("_arrangementsView");

                var swipeView = new SwipeView
                {
                    BackgroundColor = Color.Transparent,
                    Threshold = 77.0,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Swiping is possible only while the view model reports IsEditing as true.
                swipeView.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsEditing", source: arrangementsView));
                // Handlers live on root, so all rows report to the same methods.
                swipeView.SwipeStarted += root.EditedSwipeView_SwipeStarted;

                var removeTapGesture = new TapGestureRecognizer();
                removeTapGesture.Tapped += root.OnConfirmRemoveTapped;

                var removeIcon = new CustomSvgImage
                {
                    Aspect = Aspect.AspectFill,
                    HeightRequest = 20.0,
                    WidthRequest = 20.0,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.End,
                    Source = (ImageSource)new ImageSourceExtension { Source = "removeOutlined.svg" }.ProvideValue(null)
                };

                var removeLabel = new Label
                {
                    FontSize = 14.0,
                    HorizontalOptions = LayoutOptions.Center,
                    LineBreakMode = LineBreakMode.NoWrap,
                    Text = (string)new TranslateExtension { Text = "RemoveText" }.ProvideValue(null),
                    TextColor = (Color)FindResource("White")
                };
                // The icon stays in the default row 0, which puts the label beneath it.
                Grid.SetRow(removeLabel, 1);

                var removeGrid = new Grid
                {
                    Padding = new Thickness(0.0, 5.0, 0.0, 0.0),
                    HeightRequest = 70.0,
                    VerticalOptions = LayoutOptions.Center
                };
                // The tap recognizer sits on the whole grid, so tapping the label or padding also
                // triggers the remove confirmation.
                removeGrid.GestureRecognizers.Add(removeTapGesture);
                removeGrid.Children.Add(removeIcon);
                removeGrid.Children.Add(removeLabel);

                var removeItem = new SwipeItemView
                {
                    BackgroundColor = (Color)FindResource("Red"),
                    Content = removeGrid
                };
                swipeView.RightItems.Add(removeItem);

                var rowView = new EditableItemRowView();
                rowView.SetDynamicResource(VisualElement.BackgroundColorProperty, "MenuBackgroundColor");
                rowView.SetBinding(EditableItemRowView.DuplicateCommandProperty, new Binding("BindingContext.DuplicateCommand", source: arrangementsView));
                rowView.SetBinding(EditableItemRowView.EditNameCommandProperty, new Binding("BindingContext.EditNameCommand", source: arrangementsView));
                rowView.SetBinding(EditableItemRowView.IsEditingProperty, new Binding("BindingContext.IsEditing", source: arrangementsView));
                // This path has no "BindingContext." prefix, so it reads SwipeRowCommand from the
                // view object itself.
                rowView.SetBinding(EditableItemRowView.RemoveCommandProperty, new Binding("SwipeRowCommand", source: arrangementsView));
                rowView.SetBinding(EditableItemRowView.ShowDuplicateProperty, new Binding("BindingContext.IsDemoMode", converter: (IValueConverter)FindResource("bib"), source: arrangementsView));
                rowView.SetBinding(EditableItemRowView.ShowEditNameProperty, new Binding("BindingContext.IsDemoMode", converter: (IValueConverter)FindResource("bib"), source: arrangementsView));
                rowView.SetBinding(EditableItemRowView.TapCommandProperty, new Binding("BindingContext.SelectArrangementCommand", source: arrangementsView));

                swipeView.Content = rowView;
                return swipeView;
            }

            private object FindResource(string key)
            {
                // The nearest ancestor wins. For example, a "Red" entry defined on the page
                // shadows the application's entry.
                for (Element element = root; element != null; element = element.Parent)
                {
                    // Elements without a resource dictionary, or whose dictionary lacks the key,
                    // are skipped.
                    if (element is VisualElement visualElement && visualElement.Resources != null && visualElement.Resources.TryGetValue(key, out object value))
                    {
                        return value;
                    }
                }
                // Reached only when no ancestor defines the key; the indexer throws if the
                // application lacks it too.
                return Application.Current.Resources[key];
            }
        }
    }
}
