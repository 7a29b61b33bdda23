/*
 * Holds one arrangement with its sections and download state, and can reduce itself to a list item
 * for display.
 */
using ChartBuilder.Core.Interfaces;
using System.Collections.Generic;

namespace ChartBuilder.Core.Domain.Arrangements
{
    public class Arrangement : IIdentity<int>
    {
        public Arrangement() { }

        public Arrangement(int id, int version, string title, int libraryID, IEnumerable<ArrangementSection> sections, bool isDownloaded)
        {
            ID = id;
            Version = version;
            Title = title;
            LibraryID = libraryID;
            Sections = sections;
            IsDownloaded = isDownloaded;
        }

        public int ID { get; set; }
        public int Version { get; set; }
        public string Title { get; set; }
        public int LibraryID { get; set; }
        public IEnumerable<ArrangementSection> Sections { get; set; }
        public bool IsDownloaded { get; set; }

        /// <summary>
        /// The list item keeps ID, Title, IsDownloaded and Version; LibraryID and Sections are left
        /// out, and later changes to either object don't reach the other.
        /// </summary>
        public ArrangementListItem AsArrangementListItem()
        {
            return new ArrangementListItem(ID, Title, IsDownloaded, Version);
        }
    }
}
