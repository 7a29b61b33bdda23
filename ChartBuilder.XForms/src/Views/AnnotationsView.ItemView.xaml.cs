/*
 * Builds, in code, the view for one annotation row: a swipe container whose right-side action
 * shows a white remove icon above a translated label on a red background, wrapping an editable
 * row. The swipe container and the row bind with this view as source, so "BindingContext." paths
 * reach this view's view model rather than the annotation item, while "SwipeRowCommand" is read
 * from this view itself. FindResource supplies the colours, checking this view's resources before
 * the application's.
 */
using ChartBuilder.Core.Resources;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Extensions;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using ChartBuilder.Core.Utility;
using ChartBuilder.XForms.Utility;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlFilePath("Views\\AnnotationsView.xaml")]
    public partial class AnnotationsView : Grid
    {
        private View CreateAnnotationItemView()
        {
            var swipeView = new SwipeView
            {
                BackgroundColor = Color.Transparent,
                Threshold = 77d,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            // Swiping is enabled only while the view model reports editing, so the remove action
            // cannot be revealed outside edit mode.
            swipeView.SetBinding(VisualElement.IsEnabledProperty, new Binding("BindingContext.IsEditing", source: this));
            swipeView.SwipeStarted += EditedSwipeView_SwipeStarted;

            var removeItem = new SwipeItemView
            {
                BackgroundColor = (Color)FindResource("Red")
            };

            var removeGrid = new Grid
            {
                Padding = new Thickness(0d, 5d, 0d, 0d),
                HeightRequest = 70d,
                VerticalOptions = LayoutOptions.Center
            };
            var removeTap = new TapGestureRecognizer();
            removeTap.Tapped += OnConfirmRemoveTapped;
            // The tap recognizer is on the whole grid, so tapping either the icon or the label
            // triggers it.
            removeGrid.GestureRecognizers.Add(removeTap);

            var removeIcon = new CustomSvgImage
            {
                Aspect = Aspect.AspectFill,
                FillColor = (Color)FindResource("White"),
                HeightRequest = 20d,
                HorizontalOptions = LayoutOptions.Center,
                Source = (ImageSource)new ImageSourceExtension { Source = "removeOutlined.svg" }.ProvideValue(null),
                VerticalOptions = LayoutOptions.End,
                WidthRequest = 20d
            };
            removeGrid.Children.Add(removeIcon);

            var removeLabel = new Label
            {
                FontSize = 14d,
                HorizontalOptions = LayoutOptions.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                Text = (string)new TranslateExtension { Text = "RemoveText" }.ProvideValue(null),
                TextColor = (Color)FindResource("White")
            };
            // Row 1 puts the label below the icon, which its End alignment keeps at the bottom of
            // row 0.
            Grid.SetRow(removeLabel, 1);
            removeGrid.Children.Add(removeLabel);

            removeItem.Content = removeGrid;
            swipeView.RightItems.Add(removeItem);

            var row = new EditableItemRowView();
            row.SetDynamicResource(VisualElement.BackgroundColorProperty, "MenuBackgroundColor");
            row.SetBinding(EditableItemRowView.DuplicateCommandProperty, new Binding("BindingContext.DuplicateCommand", source: this));
            row.SetBinding(EditableItemRowView.EditNameCommandProperty, new Binding("BindingContext.EditNameCommand", source: this));
            row.SetBinding(EditableItemRowView.IsEditingProperty, new Binding("BindingContext.IsEditing", source: this));
            // The row's remove command comes from this view's SwipeRowCommand property, not from a
            // command on the view model.
            row.SetBinding(EditableItemRowView.RemoveCommandProperty, new Binding("SwipeRowCommand", source: this));
            row.SetBinding(EditableItemRowView.SyncCommandProperty, new Binding("BindingContext.SyncCommand", source: this));
            row.SetBinding(EditableItemRowView.TapCommandProperty, new Binding("BindingContext.SelectAnnotationCommand", source: this));

            swipeView.Content = row;
            return swipeView;
        }

        private object FindResource(string key)
        {
            // The local dictionary is checked first, so a key defined on this view overrides the
            // application-wide value. The application dictionary is then indexed directly with no
            // further fallback, and callers cast the result to Color.
            if (Resources != null && Resources.TryGetValue(key, out var value))
            {
                return value;
            }
            return Application.Current.Resources[key];
        }
    }
}
