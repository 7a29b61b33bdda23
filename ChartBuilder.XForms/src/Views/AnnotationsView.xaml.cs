/*
 * Code-behind for a grid of annotation rows. Each row is a SwipeView in _annotationList, found by
 * matching its BindingContext to an AnnotationOptionViewModel. Opening a row by command or by
 * swipe closes the other rows that have positive IDs. Removal is passed to the page's
 * AnnotationsViewModel through DeleteAnnotationCommand. Toolbar and cancel taps close every row
 * unless the view model is editing, and a row tap can force that close.
 */
using System;
using System.Windows.Input;
using System.Linq;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Command;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnnotationsView:Grid
    {
        public AnnotationsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A new RelayCommand is built each time the property is read, and it hands the swiped
        /// row's view model to ShowRemoveButton.
        /// </summary>
        public ICommand SwipeRowCommand =>
            new RelayCommand<AnnotationOptionViewModel>(ShowRemoveButton);

        private void OnConfirmRemoveTapped(object sender, EventArgs e)
        {
            if (this.BindingContext is AnnotationsViewModel vm)
            {
                // The tapped element's BindingContext is used as the row being deleted and is
                // passed as the command parameter.
                vm.DeleteAnnotationCommand.Execute((sender as View).BindingContext);
            }
        }

        private void ShowRemoveButton(AnnotationOptionViewModel annotation)
        {
            // Each GetSwipeView call searches the children again, so setting the threshold and
            // opening repeat the same lookup.
            this.GetSwipeView(annotation).Threshold = 77;
            this.GetSwipeView(annotation).Open(OpenSwipeItem.RightItems, true);
            CloseOtherSwipeView(annotation);
        }

        private void CloseOtherSwipeView(AnnotationOptionViewModel annotation)
        {
            if(this.BindingContext is AnnotationsViewModel vm)
            {
                foreach (var annotationOption in vm.AnnotationOptions)
                {
                    // The swiped row itself and any option whose ID is zero or negative are
                    // skipped.
                    if (annotationOption.ID != annotation.ID && annotationOption.ID > 0)
                    {
                        GetSwipeView(annotationOption).Close(true);
                    }
                }
            }
        }

        private void AnnotationsViewBackgroundTapped(object sender, EventArgs e)
        {

        }

        SwipeView GetSwipeView(AnnotationOptionViewModel annotation)
        {
            // Matching compares the BindingContext by reference, and null comes back when no child
            // matches or the match is not a SwipeView.
            return _annotationList.Children.FirstOrDefault(x => x.BindingContext == annotation) as SwipeView;
        }

        private void Button_ToggleEditAnnotations_Clicked(object sender, EventArgs e)
        {
            CloseSwipeView();
        }

        private void CloseSwipeView(bool forceClose = false)
        {           
            if (this.BindingContext is AnnotationsViewModel vm)
            {
                // Example: with IsEditing true and forceClose false, every row stays as it is;
                // with forceClose true, all rows close.
                if (!vm.IsEditing || forceClose)
                {
                    foreach (var child in _annotationList.Children)
                    {
                        if (child is SwipeView swpv)
                        {
                            swpv.Close(true);
                        }
                    }
                }
            }
        }

        private void EditedSwipeView_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            GetCurrentSwipeItem(sender);
        }

        private void UnEditedSwipeView_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            GetCurrentSwipeItem(sender);
        }

        private void GetCurrentSwipeItem(object sender)
        {
            var swipeView = sender as SwipeView;          
            // The row's view model is read from the SwipeView that raised the event, so both swipe
            // handlers share this path.
            var annotation = swipeView.BindingContext as AnnotationOptionViewModel;

            CloseOtherSwipeView(annotation);
        }

        private void Cancel_Button_Clicked(object sender, EventArgs e)
        {
            CloseSwipeView();
        }

        private void UnEditableAnnotationRowView_Tapped(object sender, EventArgs e)
        {
            // Forcing the close makes this tap collapse the rows even while editing.
            this.CloseSwipeView(true);
        }
    }
}
