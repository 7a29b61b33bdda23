/*
 * Selectable drawing tool with an icon, a changeable size, and stroke-width bounds that are fixed
 * at construction.
 */
using ChartBuilder.Core.Annotations;
using System.Diagnostics.CodeAnalysis;
using FFImageLoading.Forms;

namespace ChartBuilder.XForms.ViewModels.SelectionOptions
{
    public class DrawingToolOption : SelectableOption<DrawingTool>
    {
        private int _size;
        public DrawingToolOption(DrawingTool value, string imageResource, int size, int minStrokeWidth,
            int maxStrokeWidth, bool isSelected = false) :
            base(value, null, imageResource, isSelected)
        {
            // The size is stored as given and is not clamped to MinStrokeWidth or MaxStrokeWidth.
            Size = size;
            MinStrokeWidth = minStrokeWidth;
            MaxStrokeWidth = maxStrokeWidth;
        }

        public int Size
        {
            get => _size;
            set
            {
                // Setting the same size raises no notice, so bound views refresh only on real
                // changes.
                if (_size == value) { return; }
                _size = value;
                RaisePropertyChanged(nameof(Size));
            }
        }

        public int MinStrokeWidth { get; }

        public int MaxStrokeWidth { get; }
    }
}
