/*
 * A contract for annotating charts. It covers the selected tool, colour, text size and stroke
 * width, toolbar and popup visibility, annotations tied to ContentID, three commands, and async
 * setup and per-chart listing. The PopupOpenRequested and PopupCloseRequested events let the view
 * model ask its view to open or close popups.
 */
using ChartBuilder.Core.Annotations;
using ChartBuilder.Core.Domain;
using ChartBuilder.XForms.ViewModels.SelectionOptions;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ChartBuilder.XForms.ViewModels
{
    public interface IAnnotationsViewModel : IViewModel
    {
        event Action PopupOpenRequested;
        event Action PopupCloseRequested;
        /// <summary>
        /// SelectedTool is nullable, so null means no drawing tool is chosen.
        /// </summary>
        DrawingTool? SelectedTool { get; }
        DrawingToolOption SelectedToolOption { get; }
        Color SelectedColor { get; }
        int TextSize { get; }
        int StrokeWidth { get; }
        /// <summary>
        /// The new modifier hides any inherited IsToolbarOpen, so callers that use this interface
        /// type see this read-only version.
        /// </summary>
        new bool IsToolbarOpen { get; }
        bool IsAnnotating { get; }
        bool IsEditing { get; set; }

        // If using Dispatcher.InvokeOnMainThread to call HandlePaint,
        // the SKCanvasView will try to resize itself even after being led
        // into a parent with a defined height and width. This trigger
        // needs to be here to listen on the SelectedColorOption change.
        // Even though in theory it could live inside that section, it needs
        // to be on the interface so INPC can be handled correctly by Fody
        bool PaintSurfaceLogicTrigger { get; }
        IEnumerable<Annotation> Annotations { get; }
        int ContentID { get; set; }

        ICommand OpenToolbarCommand { get; }
        ICommand SelectColorCommand { get; }
        ICommand FinishEditingCommand { get; }

        void ToggleToolbar(bool closeToolbar);
        bool IsAnnotationToolSettingsShowing { get; set; }
        bool IsAnnotationSelectionShowing { get; set; }
        double ScaledTextFontSize { get; }

        /// <summary>
        /// Thanks to params, callers can pass one chart, several charts or none after the
        /// checkInternetConnection flag.
        /// </summary>
        Task InitializeAsync(bool checkInternetConnection, params Chart[] charts);
        void ResetPopups();
        /// <summary>
        /// Undo points are recorded separately from AddAnnotation and DeleteAnnotation, so callers
        /// choose when to record one.
        /// </summary>
        void AddUndoPoint();
        void AddAnnotation(Annotation annotation);
        void DeleteAnnotation(Annotation annotation);
        Task<IEnumerable<AnnotationListItem>> GetAnnotationListAsync(Chart chart);
        Task ChartSelected(Chart chart);
    }
}
