/*
 * Publishes the arrangement list with the selected arrangement's ID. The list property stays
 * settable, so it can be replaced after construction.
 */
using ChartBuilder.Core.Domain.Arrangements;
using System.Collections.Generic;

namespace ChartBuilder.Core.Messages
{
    public class ArrangementsUpdatedMessage
    {
        public ArrangementsUpdatedMessage(IEnumerable<ArrangementListItem> arrangementListItems, int selectedArrangementID)
        {
            SelectedArrangementID = selectedArrangementID;
            ArrangementListItems = arrangementListItems;
        }

        public int SelectedArrangementID { get; }
        public IEnumerable<ArrangementListItem> ArrangementListItems { get; set; }
    }
}
