/*
 * Chooses which of a song's languages to show, based on the app's current language from
 * IReferenceDataService, and derives the chart language ID from that choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Services;
using GalaSoft.MvvmLight.Ioc;

namespace ChartBuilder.XForms.Extensions
{
    public static class SongExtensions
    {
        public static SongLanguage DefaultSongLanguage(this List<SongLanguage> languages)
        {
            if (languages == null)
                return null;

            SongLanguage defaultLanguage = null;
            var refDataService = SimpleIoc.Default.GetInstance<IReferenceDataService>();
            var (ID, Name) = refDataService.GetCurrentLanguage();

            // Outcomes: if the current language is in the list, that entry; if it is absent from a
            // non-empty list, the first entry; for an empty list, a new SongLanguage built from
            // the current ID and Name. So a non-null list never yields null.
            var songLangIds = languages.Select(l => l.ID).ToList();

            // Not a supported language. Default to the first in the list
            if (!songLangIds.Contains(ID) && songLangIds.Count > 0)
            {
                defaultLanguage = languages.First();
            }
            else
            {
                defaultLanguage = languages.FirstOrDefault(l => l.ID == ID);
            }

            // Is our phone setting/language supported by this song?
            if (defaultLanguage == null)
            {
                defaultLanguage = new SongLanguage
                {
                    ID = ID,
                    Name = Name
                };
            }

            return defaultLanguage;
        }

        public static int DefaultSongChartLanguageID(this Song song)
        {
            var defaultSongLang = song.Languages.DefaultSongLanguage();

            // A null Languages list makes DefaultSongLanguage return null, so the result falls
            // back to 0; a newly built language carries whatever ChartLanguageID SongLanguage has
            // by default.
            var chartLangId = defaultSongLang?.ChartLanguageID ?? 0;

            return chartLangId;
        }
    }
}
