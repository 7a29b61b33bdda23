/*
 * Measures one chord part one character at a time, so that sharps and flats can be drawn with a
 * different paint from letters. FromChordPart first swaps b and # for the flat and sharp glyphs.
 * For each character, MakeSubPart picks one of four shared paints, depending on superscript and
 * accidental. It measures the character's width and records its x position as the width so far.
 * The part's width is the sum of these widths, and its height is the tallest sub-part's text size.
 * Superscripted parts are also raised by a negative y offset chosen from the app's chart font
 * size.
 */
using ChartBuilder.Core.Utility;
using Xamarin.Forms;

using PropertyChanged;
using SkiaSharp;
using System;
using System.Collections.Generic;
using ChartBuilder.XForms.Services;
using GalaSoft.MvvmLight.Ioc;

namespace ChartBuilder.XForms.Utility
{
    public class FormsMeasuredChordPart
    {
        /// <summary>
        /// Resolved once from SimpleIoc when the type is first used, so the provider must be
        /// registered before any chord part is measured.
        /// </summary>
        private static readonly ISkiaPaintProvider _skiaPaintProvider = SimpleIoc.Default.GetInstance<ISkiaPaintProvider>();

        public float Width { get; private set; }
        public float Height { get; private set; }
        public float XOffset { get; set; }
        public float YOffset { get; private set; }
        public List<FormsMeasuredChordSubPart> SubParts { get; private set; }

        public static FormsMeasuredChordPart FromChordPart(ChordPart chordPart)
        {
            var measuredChordPart = new FormsMeasuredChordPart()
            {
                SubParts = new List<FormsMeasuredChordSubPart>()
            };

            // "Bb" becomes "B♭" and "F#" becomes "F♯", so accidentals can be told apart by
            // comparing single characters below.
            var unicodeText = chordPart.Value.Replace("b", "♭").Replace("#", "♯");

            var totalWidth = 0.0f;
            var totalHeight = 0.0f;

            // we need to iterate over each character!
            foreach (var character in unicodeText)
            {
                var characterString = character.ToString();
                var isAccentSymbol = characterString.Equals("♯") || characterString.Equals("♭");

                // Passing the running width before adding this sub-part makes each offset its left
                // edge: widths 10 and 6 give offsets 0 and 10 and a total width of 16.
                var subPart = MakeSubPart(chordPart.IsSuperscripted, isAccentSymbol, characterString, totalWidth);
                measuredChordPart.SubParts.Add(subPart);
                totalWidth = totalWidth + subPart.Width;
                totalHeight = totalHeight < subPart.Height ? subPart.Height : totalHeight;
            }
            measuredChordPart.Width = totalWidth;
            measuredChordPart.Height = totalHeight;

            // The negative offset moves the part up. Small and any size not listed use -4.0.
            if (chordPart.IsSuperscripted)
            {
                float yOffset;
                switch (FormsApp.ChartCustomizations.ChartFontSize)
                {
                    case Core.Enum.ChartFontSize.Large: { yOffset = -4.8f; break; }
                    case Core.Enum.ChartFontSize.ExtraLarge: { yOffset = -5.76f; break; }
                    case Core.Enum.ChartFontSize.Standard:
                    default: { yOffset = -4.0f; break; }
                }
                measuredChordPart.YOffset = yOffset;
            }

            return measuredChordPart;
        }

        private static FormsMeasuredChordSubPart MakeSubPart(bool isSuperscripted, bool isAccentSymbol, string text, float xOffset)
        {
            SKPaint paint;
            if (isSuperscripted)
            {
                paint = isAccentSymbol ? _skiaPaintProvider.SuperscriptSymbolPaint : _skiaPaintProvider.SuperscriptChordPaint;
            }
            else
            {
                paint = isAccentSymbol ? _skiaPaintProvider.SymbolPaint : _skiaPaintProvider.ChordPaint;
            }
            var subPart = new FormsMeasuredChordSubPart
            {
                Width = paint.MeasureText(text),
                Paint = paint,
                XOffset = xOffset,
                Text = text,
            };
            return subPart;
        }
    }

    /// <summary>
    /// Height is read from the paint's TextSize, so it is the font size rather than the measured
    /// height of the glyph.
    /// </summary>
    public struct FormsMeasuredChordSubPart
    {
        public float Width { get; set; }
        public float Height
        {
            get
            {
                return Paint.TextSize;
            }
        }
        public SKPaint Paint { get; set; }
        public float XOffset { get; set; }
        public string Text { get; set; }
    }
}
