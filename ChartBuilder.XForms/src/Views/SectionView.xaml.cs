/*
 * Draws one chart section, or one slice of a section, onto a SkiaSharp canvas and sends taps on it
 * to rehearsal playback. Changing the binding context invalidates the canvas. The paint handler
 * then walks the section's measured lines and, for each line in the visible range, draws measure
 * notes, chord sub-parts, lyrics and dashes. A partial section narrows that range, shifts drawing
 * up so its first line sits near the top, and hides the header, notes and outline edges that
 * belong to other slices. Paints come from a shared ISkiaPaintProvider taken from the IoC
 * container.
 */
using System;
using System.Windows.Input;
using ChartBuilder.Core;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Messages;
using ChartBuilder.XForms.Services;
using ChartBuilder.XForms.Utility;
using GalaSoft.MvvmLight.Ioc;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ChartBuilder.XForms.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class SectionView : Grid
	{
		/// <summary>
		/// Re-read from BindingContext on every access, so it is null whenever the context is not a
		/// FormsMeasuredSection.
		/// </summary>
		private FormsMeasuredSection _section => BindingContext as FormsMeasuredSection;
		private readonly ISkiaPaintProvider _skiaPaintProvider = SimpleIoc.Default.GetInstance<ISkiaPaintProvider>();

		public const int LEFT_PADDING = 10;

		public SectionView()
		{
			// Only the landscape layout forces the fixed app-wide section width. Any other layout
			// leaves the width to the parent.
			if (FormsApp.ChartCustomizations.ChartLayout.Type == ChartLayout.Paging)
				WidthRequest = FormsApp.SectionWidth;
			InitializeComponent();
		}

		public static readonly BindableProperty CommandProperty = BindableProperty.Create(
			"Command",
			typeof(ICommand),
			typeof(SectionView));

		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set
			{
				// Returning on an unchanged value avoids raising a redundant PropertyChanged.
				if (Equals(Command, value))
					return;
				SetValue(CommandProperty, value);
				OnPropertyChanged();
			}
		}

		public static readonly BindableProperty DoubleTapCommandProperty = BindableProperty.Create(
			"DoubleTapCommand",
			typeof(ICommand),
			typeof(SectionView));

		public ICommand DoubleTapCommand
		{
			get => (ICommand)GetValue(DoubleTapCommandProperty);
			set
			{
				if (Equals(DoubleTapCommand, value))
					return;
				SetValue(DoubleTapCommandProperty, value);
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// The annotation layer is a separate view above the chart canvas, so redrawing it does not
		/// repaint the chart text.
		/// </summary>
		public void InvalidateAnnotationsCanvas() => _annotationDrawingView.InvalidateCanvas();

		private void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
		{
			try
			{
				args.Surface.ApplyCanvasScale(1, 0);

				var canvasView = sender as SKCanvasView;

				// A height mismatch is only logged, and drawing goes on with the measured
				// coordinates.
				if (_section.Height != canvasView.Height)
					App.Logger().Trace("Height different than expected for section: " + _section.Name +
							", " + _section.Height + ", actual: " + canvasView.Height);

				//top and start indexes
				var i = 0;
				// A full section draws every line: with 5 lines, i is 0 and top is 4.
				var top = _section.MeasuredLines.Count - 1;

				if (canvasView.BindingContext is FormsPartialMeasuredSection partialMeasuredSection)
				{
					_partialSectionTopOutlineBlocker.IsVisible = !partialMeasuredSection.IsTopOfSection;
					_partialSectionBottomOutlineBlocker.IsVisible = !partialMeasuredSection.IsBottomOfSection;
					i = partialMeasuredSection.FirstLineToDisplay;
					top = partialMeasuredSection.FirstLineToDisplay + partialMeasuredSection.LinesToDisplay - 1;
					_mdNotes.IsVisible = partialMeasuredSection.IsTopOfSection;
					_sectionHeader.IsVisible = partialMeasuredSection.IsTopOfSection;
				}

				SKCanvas canvas = args.Surface.Canvas;

				var lineI = 0;
				float offset = 0;

				foreach (var line in _section.MeasuredLines)
				{
					if (i != 0 && lineI == i - 1)
						offset = line.Y + 15;

					// Lines outside i..top are skipped but still counted, so lineI keeps matching
					// list positions.
					if (i <= lineI && lineI <= top)
					{
						//chords

						var lineX = 0f;
						foreach (var measureBlock in line.MeasuredBlocks)
						{
							if (!string.IsNullOrEmpty(measureBlock.MeasuredMeasureNote.DrawnText))
							{
								var noteY = line.Y - offset;
								var noteX = line.X + measureBlock.XOffset + lineX;
								// Only blocks that have a measure note widen lineX, which pushes
								// the block's chords and lyric to the right.
								lineX += measureBlock.MeasuredMeasureNote.Width;
								canvas.DrawText(measureBlock.MeasuredMeasureNote.DrawnText, noteX, noteY, _skiaPaintProvider.ChordPaint);
							}

							if (!string.IsNullOrWhiteSpace(measureBlock.MeasuredChord.Text))
							{
								foreach (var chordPart in measureBlock.MeasuredChord.MeasuredChordParts)
								{
									var y = line.Y + chordPart.YOffset - offset;
									foreach (var chordSubPart in chordPart.SubParts)
									{
										var x = SectionView.LEFT_PADDING + line.X + measureBlock.XOffset + lineX
												+ chordPart.XOffset + chordSubPart.XOffset;
										// The shared chord paint is recoloured on every draw so it
										// follows the current theme.
										chordSubPart.Paint.Color = FormsApp.CurrentTheme == ApplicationTheme.Dark
												? SKColors.White
												: SKColors.Black;
										canvas.DrawText(chordSubPart.Text, x, y, chordSubPart.Paint);
									}
								}
							}

							if (!string.IsNullOrWhiteSpace(measureBlock.MeasuredLyric.Lyric))
							{
								// A null Lyric is drawn as an empty string. The fallback paint is
								// used when the measured lyric asks for it.
								canvas.DrawText(measureBlock.Lyric ?? "", LEFT_PADDING + line.X + measureBlock.XOffset + lineX,
									line.Y + line.LyricYOffset - offset,
									measureBlock.MeasuredLyric.UseFallbackFont ? _skiaPaintProvider.FallbackPaint : _skiaPaintProvider.LyricPaint);
							}

							if (measureBlock.HasDash)
							{
								// The dash is a rectangle one unit tall, placed 5 units above the
								// lyric baseline.
								canvas.DrawRect(LEFT_PADDING + line.X + measureBlock.XOffset + measureBlock.DashXOffset, line.Y + line.LyricYOffset
										- offset - 5, measureBlock.DashWidth, 1, _skiaPaintProvider.LyricPaint);
							}
						}
					}

					lineI++;
				}
			} catch(Exception ex)
			{
				// Exceptions are logged and swallowed, so a failed section leaves a partly drawn
				// canvas instead of propagating out of the paint event.
				App.Logger().Error(ex, "Error while rendering section view canvas");
			}
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			// The canvas has no bindings of its own, so a new section needs an explicit repaint.
			_canvasView.InvalidateSurface();
		}

		private void TapGestureRecognizer_Tapped(object sender, EventArgs e) => OnSectionTapped();

		private void TapGestureRecognizer_DoubleTapped(object sender, EventArgs e) => OnSectionTapped(true);

		private void OnSectionTapped(bool doubleTapped = false)
		{

			var section = BindingContext as FormsMeasuredSection;
			int? setlistSongSectionID = null;

			if (section.SetlistSongSectionID != section.ID)
				setlistSongSectionID = section.SetlistSongSectionID;

			// The doubleTapped flag lets the receiver tell the two gestures apart, and the message
			// also carries the section's looping state.
			App.Messenger.Send(new RehearsalMixSectionPushMessage(section.ID, setlistSongSectionID ?? section.ID, section.IsLooping, doubleTapped));
		}
	}
}
