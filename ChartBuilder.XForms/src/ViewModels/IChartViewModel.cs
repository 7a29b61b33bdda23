/*
 * Shared contract for view models that page through a chart. It exposes the page list and next and
 * previous navigation, flags for which menus and panels show, and whether local changes exist. It
 * also exposes the settings, annotations and arrangements view models that it composes.
 */
using System;
using System.Collections.Generic;
using ChartBuilder.XForms.Utility;

namespace ChartBuilder.XForms.ViewModels
{
    public interface IChartViewModel : IViewModel
    {
        event Action PopoverMenuStateChanged;

        List<BaseChartPage> ChartPages { get; }

        bool IsPopoverMenuOpen { get; set; }

        bool ShowRehearsalMixPlayer { get; }

        IChartSettingsViewModel ChartSettingsViewModel { get; }

        IAnnotationsViewModel AnnotationsViewModel { get; }

        IArrangementsViewModel ArrangementsViewModel { get; }

        bool ShowOverflowMenu { get; }

        bool ShowChartSettings { get; }

        bool ShowChartCustomizations { get; }

        bool IsSetlistSongsMenuOpen { get; }

        bool ShowAddArrangementSectionSelection { get; set; }

        bool HasLocalChanges { get; }

        void GoToNextPage();

        void GoToPreviousPage();
    }
}
