/*
 * Code-behind for a setlist view that manages one swipe row per song. Swiping a row opens its
 * remove button and closes every other row. Tapping confirm removes the song through the view
 * model, or, for a demo setlist, shows a notice and closes the row. Turning IsEditing off closes
 * all rows. Rows are located by the song object bound to them.
 */
using System.Linq;
using System.Windows.Input;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Resources;
using ChartBuilder.XForms.ViewModels;
using GalaSoft.MvvmLight.Command;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetlistView : ContentView
    {
        /// <summary>
        /// HandleIsEditingChanged runs whenever SetValue actually changes the stored value,
        /// including changes made through bindings.
        /// </summary>
        public static BindableProperty IsEditingProperty =
            BindableProperty.Create(nameof(IsEditing), typeof(bool), typeof(SetlistView),
                default(bool), BindingMode.OneWay, null, HandleIsEditingChanged);

        public SetlistView()
        {
            InitializeComponent();
        }

        public bool IsEditing
        {
            get { return (bool)GetValue(IsEditingProperty); }
            set
            {
                // Returning early when the value is unchanged avoids a redundant SetValue and a
                // duplicate PropertyChanged notification.
                if (IsEditing == value)
                {
                    return;
                }

                SetValue(IsEditingProperty, value);
                OnPropertyChanged();
            }
        }

        public ICommand SwipeRowCommand
        {
            get
            {
                // Each read of the property builds a new RelayCommand, so the command object is
                // not reused between reads.
                return new RelayCommand<SetlistSong>(ShowRemoveButton);
            }
        }

        void ShowRemoveButton(SetlistSong song)
        {
            var swipeView = GetSwipeView(song);

            swipeView.Threshold = 77;
            swipeView.Open(OpenSwipeItem.RightItems);
            // Closing the other rows after opening this one leaves only this song's row open; rows
            // are compared by ID, not by reference.
            CloseOtherSwipeView(song);
        }

        async void ConfirmRemove_Tapped(object sender, System.EventArgs e)
        {
            var bindingContext = BindingContext;

            if (bindingContext is SetlistOverviewViewModel viewModel)
            {
                // The tapped element inherits its row's binding context, which is the song to
                // remove.
                var song = (sender as View).BindingContext as SetlistSong;

                if (viewModel.IsDemoSetlist)
                {
                    await ChartBuilder.Core.App.UserNotifier.ShowOptionsDialogAsync(AppResources.DemoModeDeleteSongsText, AppResources.DemoModeRestrictedText, AppResources.GotItText);                    
                    // The song stays in the list, so its row is closed to hide the remove button
                    // again.
                    GetSwipeView(song).Close();
                }
                else
                {
                    viewModel.RemoveSetlistSongCommand.Execute(song);
                }
            }
        }

        void CloseOtherSwipeView(SetlistSong song)
        {
            if (BindingContext is SetlistOverviewViewModel viewModel)
            {
                foreach (var s in viewModel.SetlistSongs)
                {
                    if (s.ID != song.ID)
                    {
                        GetSwipeView(s).Close();
                    }
                }
            }
        }

        static void HandleIsEditingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            // Only a change to false closes the rows; switching editing on leaves them as they
            // are.
            if ((bool)newValue == true)
            {
                return;
            }

            var setlistView = (SetlistView)bindable;

            if (setlistView.BindingContext is SetlistOverviewViewModel viewModel)
            {
                foreach (var song in viewModel.SetlistSongs)
                {
                    var songRow = setlistView._songCollection.Children.Where(x => x.BindingContext == song).FirstOrDefault() as StackLayout;
                    var songSwipeView = songRow.Children.FirstOrDefault() as SwipeView;

                    songSwipeView.Close();
                }
            }
        }

        /// <summary>
        /// Matches the row in _songCollection whose BindingContext is this same song instance, and
        /// takes that row's first child as its SwipeView.
        /// </summary>
        private SwipeView GetSwipeView(SetlistSong song)
            => (_songCollection.Children
                .Where(x => x.BindingContext == song)
                .FirstOrDefault() as StackLayout)
            .Children.FirstOrDefault() as SwipeView;
    }
}
