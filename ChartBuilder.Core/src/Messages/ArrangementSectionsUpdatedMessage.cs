/*
 * Carries one arrangement's ID, name and version together with its sections. The section sequence
 * is stored as passed, so a deferred query would run again on each enumeration.
 */
using ChartBuilder.Core.Domain.Arrangements;
using System.Collections.Generic;

namespace ChartBuilder.Core.Messages
{
    public class ArrangementSectionsUpdatedMessage
    {
        public ArrangementSectionsUpdatedMessage(int arrangementID, string arrangementName, int arrangementVersion, IEnumerable<ArrangementSection> arrangementSections)
        {
            ArrangementID = arrangementID;
            ArrangementName = arrangementName;
            ArrangementVersion = arrangementVersion;
            ArrangementSections = arrangementSections;
        }

        public int ArrangementID { get; }
        public string ArrangementName { get; }
        public int ArrangementVersion { get; }
        public IEnumerable<ArrangementSection> ArrangementSections { get; }
    }
}
