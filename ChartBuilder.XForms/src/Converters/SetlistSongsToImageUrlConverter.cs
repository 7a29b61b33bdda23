/*
 * Picks an album-art thumbnail URL for a setlist from its song list. It accepts either
 * List<SetlistSongLite> or List<SetlistSong> and applies the same rules to both. The parameter is
 * a one-based position, and it is used only when the list has at least four songs.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Resources;
using ChartBuilder.XForms.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Converters
{
    public class SetlistSongsToImageUrlConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var assemblyFullName = typeof(AppResources).Assembly.FullName;
            // A resource URI with the assembly's full name in its query, returned for null, empty
            // or unrecognised values.
            var defaultImg = "resource://ChartBuilder.Core.Resources.missingAlbumArt.svg?Assembly=" + assemblyFullName;

            if (value is List<SetlistSongLite> setlistSongs && setlistSongs.Count > 0)
            {
                // With fewer than four songs, or no parameter, every position shows the first
                // song's thumbnail.
                if (setlistSongs.Count < 4 || parameter == null)
                {
                    return setlistSongs.First().ImageUrlThumb;
                }
                else
                {
                    // Parameter "3" on a five-song list returns the third song's thumbnail; a
                    // position beyond the count falls back to the first song, and a non-numeric
                    // parameter throws during parsing.
                    int idx = int.Parse(parameter.ToString());
                    if (idx <= setlistSongs.Count)
                    {
                        return setlistSongs[idx - 1].ImageUrlThumb;
                    }
                    else
                    {
                        return setlistSongs.First().ImageUrlThumb;
                    }
                }
            }
            else if (value is List<SetlistSong> songChartSets && songChartSets.Count > 0)
            {
                // Same selection rules as the SetlistSongLite branch above.
                if (songChartSets.Count < 4 || parameter == null)
                {
                    return songChartSets.First().ImageUrlThumb;
                }
                else
                {
                    int idx = int.Parse(parameter.ToString());
                    if (idx <= songChartSets.Count)
                    {
                        return songChartSets[idx - 1].ImageUrlThumb;
                    }
                    else
                    {
                        return songChartSets.First().ImageUrlThumb;
                    }
                }
            }

            return defaultImg;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
