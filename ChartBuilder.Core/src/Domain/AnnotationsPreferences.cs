/*
 * Stores the current drawing tool and a color and stroke thickness for each tool.
 */
using ChartBuilder.Core.Annotations;
using System.Collections.Generic;

namespace ChartBuilder.Core.Domain
{
    public class AnnotationsPreferences
    {
        public DrawingTool SelectedTool { get; set; }
        public IDictionary<DrawingTool, (AnnotationColor color, int strokeThickness)> ToolPreferences  { get; set; }

        /// <summary>
        /// Builds a new instance and dictionary on each call, so changing one result leaves later
        /// defaults untouched. Pen is selected; pen, highlighter and text entry use red at 3, 14
        /// and 18, and the eraser uses no color at 50.
        /// </summary>
        public static AnnotationsPreferences Default()
        {
            return new AnnotationsPreferences
            {
                SelectedTool = DrawingTool.Pen,
                ToolPreferences = new Dictionary<DrawingTool, (AnnotationColor color, int strokeThickness)>
                {
                    { DrawingTool.Pen, (color: AnnotationColor.Red, strokeThickness: 3) },
                    { DrawingTool.Highlighter, (color: AnnotationColor.Red, strokeThickness: 14) },
                    { DrawingTool.TextEntry, (color: AnnotationColor.Red, strokeThickness: 18) },
                    { DrawingTool.Eraser, (color: AnnotationColor.None, strokeThickness: 50) },
                }
            };
        }
    }
}
