/*
 * Holds one dated setlist with its songs, version, flags and service times, and produces two other
 * views of it. AsModifiedSetlist clones it through JsonExtensions into a ModifiedSetlist.
 * AsSetlistLite copies chosen fields, song summaries and optional team members into a SetlistLite,
 * then calls the OnCastAsSetlistLite hook.
 */
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Utility;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ChartBuilder.Core.Domain
{
    public class Setlist : IIdentity<int>
    {
        public Setlist()
        {
            // Songs has no setter, so this list is the only one; callers fill it with Add.
            Songs = new List<SetlistSong>();
        }

        public bool IsPinned { get; set; }

        public int ID { get; set; }

        public string Title { get; set; }

        public DateTime SetlistDate { get; set; }

        public string Tag { get; set; }

        public string Description { get; set; }

        public string ChangeNote { get; set; }

        public int Version { get; set; }

        /// <summary>
        /// When looking at the setlist if the user is in the same view that this setlist was updated
        /// then we will prompt them they are looking at old data
        /// </summary>
        public bool NewVersionAvailable { get; set; }

        public string NewVersionChangeNote { get; set; }

        public bool SetlistDeletedInCloud { get; set; }

        public int SongCount { get; set; }

        public double Duration { get; set; }

        public List<SetlistSong> Songs { get; }

        public bool HasLoadedOfflinePlaceholderCharts { get; set; }

        public bool Projected { get; set; }

        public bool Streamed { get; set; }

        public bool Reported { get; set; }

        public int ServiceTypeID { get; set; }

        public bool IsSetlistOffline { get; set; }

        public IEnumerable<ServiceTime> Times { get; set; }

        /// <summary>
        /// JsonIgnore keeps this flag out of Newtonsoft.Json serialization; AsSetlistLite copies it
        /// explicitly.
        /// </summary>
        [JsonIgnore]
        public bool IsDemoSetlist { get; set; }


        public ModifiedSetlist AsModifiedSetlist()
        {
            var setlist = JsonExtensions.CloneFrom<Setlist, ModifiedSetlist>(this);
            // The date is set again from this object after cloning, so the result carries this
            // setlist's value whatever the clone produced.
            setlist.SetlistDate = SetlistDate;
            return setlist;
        }

        public SetlistLite AsSetlistLite(List<SetlistTeamMember> teamMembers = null)
        {
            // Tag, Description, Times and HasLoadedOfflinePlaceholderCharts are not carried over,
            // and SongCount is copied as stored rather than counted from Songs.
            var lite = new SetlistLite()
            {
                SetlistDate = SetlistDate,
                SongCount = SongCount,
                Duration = Duration,
                Title = Title,
                Version = Version,
                ID = ID,
                NewVersionAvailable = NewVersionAvailable,
                NewVersionChangeNote = NewVersionChangeNote,
                SetlistDeletedInCloud = SetlistDeletedInCloud,
                IsPinned = IsPinned,
                ChangeNote = ChangeNote,
                IsDemoSetlist = IsDemoSetlist,
                Projected = Projected,
                Streamed = Streamed,
                Reported = Reported,
                ServiceTypeID = ServiceTypeID,
                IsSetlistOffline = IsSetlistOffline
            };

            foreach (var song in Songs)
            {
                // Songs keep their order; Title becomes Name and SelectedLanguageID becomes
                // LanguageID.
                lite.Songs.Add(new SetlistSongLite() { ID = song.ID, Name = song.Title, Version = song.Version, LanguageID = song.SelectedLanguageID, ImageUrlThumb = song.ImageUrlThumb, ImageUrlFull = song.ImageUrlFull });
            }

            if (teamMembers != null)
            {
                foreach (var teamMember in teamMembers)
                {
                    lite.TeamMembers.Add(teamMember);
                }
            }

            // Runs last, after songs and team members are added, so an override sees the finished
            // lite; the base hook does nothing.
            OnCastAsSetlistLite(lite);

            return lite;
        }

        protected virtual void OnCastAsSetlistLite(SetlistLite setlistLite)
        {

        }
    }
}
