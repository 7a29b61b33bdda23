/*
 * Result with an IEnumerable of ArrangementListItem, created as an empty List so iteration needs
 * no null check.
 */
using ChartBuilder.Core.Domain.Arrangements;
using System.Collections.Generic;

namespace ChartBuilder.Core.LogicResults
{
    public class ArrangementListResult : LogicResult<IEnumerable<ArrangementListItem>>
    {
        public ArrangementListResult()
        {
            Payload = new List<ArrangementListItem>();
        }
    }
}
