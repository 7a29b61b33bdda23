using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Utility;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.ViewModels;
using FluentValidation;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace ChartBuilder.XForms.Pages
{
    public partial class SetlistOverviewPage : MvvmContentPage
    {
      private static object AsObject(SetlistOverviewViewModel viewModel) => viewModel;
    }

    /// <summary>
    /// Represents a set of arguments to navigate to the <see cref="SetlistOverviewPage"/>.
    /// </summary>
    public class SetlistOverviewPageNavigationArgs
    {
        /// <summary>
        /// Constructs a new instance of the <see cref="SetlistOverviewPageNavigationArgs"/> class.
        /// </summary>
        /// <param name="setlistID">ID of the setlist to show.</param>
        /// <param name="version">Version of the setlist to show.</param>
        /// <param name="name">Name of the setlist to show.</param>
        /// <param name="date">Date of the setlist to show.</param>
        /// <param name="duration">Duration of the setlist to calculate.</param>
        /// <param name="showDemoSetlist">Whether to show an demo setlist if the specified one doesn't exist or not.</param>
        public SetlistOverviewPageNavigationArgs(int setlistID, int version, string name = null, DateTime? date = null,
            double? duration = null, bool showDemoSetlist = false)
        {
            SetlistID = setlistID;
            Version = version;
            Name = name;
            Date = date;
            Duration = duration;
            ShowDemoSetlist = showDemoSetlist;
        }

        /// <summary>
        /// Gets the ID of the setlist to show.
        /// </summary>
        public int SetlistID { get; }

        /// <summary>
        /// Gets the version to show.
        /// </summary>
        public int Version { get; }

        /// <summary>
        /// Gets the name of the setlist to show.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the date of the setlist to show.
        /// </summary>
        public DateTime? Date { get; }

        /// <summary>
        /// Gets the duration of the setlist to calculate the breaks from.
        /// </summary>
        public double? Duration { get; }

        /// <summary>
        /// Gets whether to show an demo setlist if the specified one doesn't exist or not.
        /// </summary>
        public bool ShowDemoSetlist { get; }

        /// <summary>
        /// Converts the <see cref="SetlistOverviewPageNavigationArgs"/> instance to a navigation arguments dictionary.
        /// </summary>
        /// <returns>Navigation arguments dictionary.</returns>
        public Dictionary<string, string> ToNavigationArgs()
        {
            var dictionary = new Dictionary<string, string>()
            {
                { nameof(SetlistID), SetlistID.ToString(CultureInfo.InvariantCulture) },
                { nameof(Version), Version.ToString(CultureInfo.InvariantCulture) },
                { nameof(Name), Name },
                { nameof(ShowDemoSetlist), ShowDemoSetlist.ToString() }
            };
            if (Date.HasValue)
                dictionary.Add(nameof(Date), Date.Value.ToString());
            if (Duration.HasValue)
                dictionary.Add(nameof(Duration), Duration.Value.ToString(CultureInfo.InvariantCulture));
            return dictionary;
        }
    }
}
