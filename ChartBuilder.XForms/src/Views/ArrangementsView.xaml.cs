/*
 * Code-behind for a grid of arrangement rows, each a SwipeView bound to an
 * ArrangementOptionViewModel under a parent ArrangementsViewModel. Rows are found by their
 * BindingContext among the children of _arrangementsList. Opening or starting a swipe on one row
 * closes the others. Deleting a row is handed to the view model's command.
 */
using System;
using System.Linq;
using System.Windows.Input;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Command;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    public partial class ArrangementsView : Grid
    {
        public ArrangementsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each read builds a new RelayCommand whose parameter is the swiped row's view model.
        /// </summary>
        public ICommand SwipeRowCommand
        {
            get
            {
                return new RelayCommand<ArrangementOptionViewModel>(ShowRemoveButton);
            }
        }

        /// <summary>
        /// Rows are force-closed first, so they close even while editing; the tapped element's
        /// BindingContext is the arrangement to delete.
        /// </summary>
        void OnConfirmRemoveTapped(object sender, EventArgs e)
        {
            CloseSwipeView(forceClose: true);

            ArrangementsViewModel viewModel = this.BindingContext as ArrangementsViewModel;
            if (viewModel is not null)
                viewModel.DeleteArrangementCommand.Execute((sender as View).BindingContext);
        }

        /// <summary>
        /// Opens the row's right-side items with animation, then closes the other rows so only one
        /// remove button shows.
        /// </summary>
        void ShowRemoveButton(ArrangementOptionViewModel arrangement)
        {
            GetSwipeView(arrangement).Threshold = 77;
            GetSwipeView(arrangement).Open(OpenSwipeItem.RightItems, true);
            CloseOtherSwipeView(arrangement);
        }
        /// <summary>
        /// Rows sharing the given ID, or with an ID of zero or below, stay as they are.
        /// </summary>
        void CloseOtherSwipeView(ArrangementOptionViewModel arrangement)
        {
            ArrangementsViewModel viewModel = this.BindingContext as ArrangementsViewModel;
            if (viewModel is not null)
            {
                foreach (ArrangementOptionViewModel item in viewModel.ArrangementOptions)
                    if (item.ID != arrangement.ID && item.ID > 0)
                        GetSwipeView(item).Close();
            }
        }

        void ArrangementsViewBackgroundTapped(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Matches BindingContext by reference and returns the first such child, or null if none is
        /// bound.
        /// </summary>
        SwipeView GetSwipeView(ArrangementOptionViewModel arrangement)
        {
            return (SwipeView)_arrangementsList.Children.FirstOrDefault(x => x.BindingContext == arrangement);
        }

        void Button_ToggleEditArrangements_Clicked(object sender, EventArgs e)
        {
            CloseSwipeView();
        }
        /// <summary>
        /// Unless forced, rows close only when the view model is not editing; with no
        /// ArrangementsViewModel bound, nothing closes.
        /// </summary>
        void CloseSwipeView(bool forceClose = false)
        {
            ArrangementsViewModel viewModel = this.BindingContext as ArrangementsViewModel;
            if (viewModel is not null && (!viewModel.IsEditing || forceClose))
            {
                foreach (View child in _arrangementsList.Children)
                {
                    if (child is SwipeView swipeView)
                    {
                        swipeView.Close();
                    }
                }
            }
        }

        void EditedSwipeView_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            GetCurrentSwipeItem(sender);
        }
        void UnEditedSwipeView_SwipeStarted(object sender, SwipeStartedEventArgs e)
        {
            GetCurrentSwipeItem(sender);
        }
        /// <summary>
        /// Takes the swiped row's view model from its BindingContext so other open rows close as a
        /// new swipe begins.
        /// </summary>
        void GetCurrentSwipeItem(object sender)
        {
            var swipeView = sender as SwipeView;
            var currentArrangement = swipeView.BindingContext as ArrangementOptionViewModel;

            CloseOtherSwipeView(currentArrangement);
        }

        void Cancel_Button_Clicked(object sender, EventArgs e)
        {
            CloseSwipeView();
        }

        void UnEditableArrangementsRowView_Tapped(object sender, EventArgs e)
        {
            CloseSwipeView(forceClose: true);
        }
    }
}
