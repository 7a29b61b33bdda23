/*
 * A song list row with two-way bindable flags for its add state and an artist tap command, which
 * moves its artist label according to width. When the row is laid out wider than 500 units, the
 * label goes to column 1, row 0 at width 250, and artist taps turn on. Otherwise the label returns
 * to the placement captured at construction. A tap on the artist label either runs the artist
 * command with an Artist built from the bound Song or falls back to the song tap command.
 */
using ChartBuilder.Core.Domain;
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SongRowView : SongView
    {
        public static BindableProperty IsAddingProperty = BindableProperty.Create(nameof(IsAdding), typeof(bool), typeof(SongRowView), false, BindingMode.TwoWay);
        public static BindableProperty IsAddedProperty = BindableProperty.Create(nameof(IsAdded), typeof(bool), typeof(SongRowView), false, BindingMode.TwoWay);
        public static BindableProperty ArtistTapCommandProperty = BindableProperty.Create(nameof(ArtistTapCommand), typeof(ICommand), typeof(SongRowView), null, BindingMode.TwoWay);

        /// <summary>
        /// True only while the last size allocation was wider than 500; Artist_Tapped reads it to
        /// choose which command runs.
        /// </summary>
        private bool _isArtistTapActive;
        private int _narrowArtistColumn;
        private int _narrowArtistRow;
        private double _narrowArtistWidth;

        public SongRowView() : base()
        {
            InitializeComponent();
            // Saves the label's XAML-defined cell and width so the narrow layout can restore them
            // after a wide layout has moved the label.
            this._narrowArtistColumn = Grid.GetColumn(this._artistNameLabel);
            this._narrowArtistRow = Grid.GetRow(this._artistNameLabel);
            this._narrowArtistWidth = this._artistNameLabel.WidthRequest;
        }

        public bool IsAdding
        {
            get
            {
                return (bool)GetValue(IsAddingProperty);
            }
            set
            {
                // Equal values are skipped, so the explicit notification below is raised only on a
                // real change.
                if (IsAdding != value)
                {
                    SetValue(IsAddingProperty, value);
                    OnPropertyChanged(nameof(IsAdding));
                }
            }
        }

        public bool IsAdded
        {
            get
            {
                return (bool)GetValue(IsAddedProperty);
            }
            set
            {
                if (IsAdded != value)
                {
                    SetValue(IsAddedProperty, value);
                    OnPropertyChanged(nameof(IsAdded));
                }
            }
        }

        public ICommand ArtistTapCommand
        {
            get => (ICommand)GetValue(ArtistTapCommandProperty);
            set
            {
                if (!object.Equals(ArtistTapCommand, value))
                {
                    SetValue(ArtistTapCommandProperty, value);
                    OnPropertyChanged(nameof(ArtistTapCommand));
                }
            }
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            // Example: a width of 600 takes the wide layout, while exactly 500 takes the narrow
            // one.
            if(width > 500)
            {
                Grid.SetColumn(this._artistNameLabel, 1);
                Grid.SetRow(this._artistNameLabel, 0);
                this._artistNameLabel.WidthRequest = 250;
                this._isArtistTapActive = true;
            }
            else
            {
                Grid.SetColumn(this._artistNameLabel, this._narrowArtistColumn);
                Grid.SetRow(this._artistNameLabel, this._narrowArtistRow);
                this._artistNameLabel.WidthRequest = this._narrowArtistWidth;
                this._isArtistTapActive = false;
            }
        }

        private void Artist_Tapped(object sender, EventArgs e)
        {
            // A BindingContext that is not a Song makes the tap do nothing.
            Song song = this.BindingContext as Song;

            if(song != null)
            {
                // In the narrow layout, or with no artist command bound, an artist tap acts like a
                // tap on the song itself.
                if(ArtistTapCommand != null && this._isArtistTapActive)
                {
                    Artist artist = new Artist() { ID = song.ArtistID, Name = song.ArtistName, ImageUrlFull = song.ImageUrlFull };
                    ArtistTapCommand.Execute(artist);
                }  
                else
                {
                    TapCommand?.Execute(song);
                } 
            }
        }
    }
}
