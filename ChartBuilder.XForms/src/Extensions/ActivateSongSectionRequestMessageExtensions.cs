using ChartBuilder.Core;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Messages;
using ChartBuilder.Core.Utility;
using ChartBuilder.XForms.Utility;
using System.Collections.Generic;
using System.Linq;

namespace ChartBuilder.XForms.Extensions
{
    public static class ActivateSongSectionRequestMessageExtensions
    {
        public static FormsMeasuredSection ResolveSectionIDToActivate(this ActivateSongSectionRequestMessage message, List<FormsMeasuredSection> sections)
        {
            //If the ID was preset, then use it, otherwise, resolve the setlist ID
            int sectionIDToShow = (message.SetlistSongSectionID == 0) ? message.SongSectionID : message.SetlistSongSectionID;

            var section = sections.FirstOrDefault(s => s.SetlistSongSectionID == sectionIDToShow || s.ID == sectionIDToShow);

            //No section found
            if (section == null)
            {
                App.Messenger.Send(new LoopSectionMessage(0, false));
                return null;
            }

            //Detect the parent section e.g. if we received a ID-123, then select "SongSectionType Verse 1"
            if (FormsApp.ChartCustomizations.SongSectionType.Type == SongSectionType.Condensed && section.ParentID > 0 && message.ShowParentSection)
            {
                sectionIDToShow = section.ParentID;
            }
            else if (!section.ShouldShow(FormsApp.ChartCustomizations))
            {
                //If the song type is Custom, and the current section shouldn't be shown, search for its root version.
                var indexOfSection = FormsApp.CurrentChart.Sections.IndexOf(section);

                while (indexOfSection > 0)
                {
                    indexOfSection--;
                    var testSection = FormsApp.CurrentChart.Sections[indexOfSection];

                    if (testSection.ShouldShow(FormsApp.ChartCustomizations))
                    {
                        if (testSection.Abbreviation == section.Abbreviation)
                        {
                            sectionIDToShow = testSection.ID;
                        }

                        break;
                    }
                }
            }

            if (message.HighlightSection)
            {
                //This just sets the headerbar to the section name, to distinguish what section is currently playing on.
                var highlightSectionMessage = new HighlightSectionMessage(sectionIDToShow);
                App.Messenger.Send(highlightSectionMessage); 
            }

            //Handles cases where we want to go to a specific section then continue on, i.e. KeyChange.
            if (message.ShouldLoop != null) App.Messenger.Send(new LoopSectionMessage(sectionIDToShow, (bool)message.ShouldLoop));

            //Look up again in case we've updated the section ID above
            section = sections.FirstOrDefault(s => s.SetlistSongSectionID == sectionIDToShow || s.ID == sectionIDToShow);
            return section;
        }
    }
}
