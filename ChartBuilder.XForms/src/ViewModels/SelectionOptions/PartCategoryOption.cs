/*
 * Groups part options under a category ID and title. The collection is stored as passed, not
 * copied, so the caller's later changes to it appear here and in bound views.
 */
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace ChartBuilder.XForms.ViewModels.SelectionOptions
{
    public class PartCategoryOption : SelectableOption
    {
        public PartCategoryOption(int categoryID, string title, ObservableCollection<PartOption> parts)
        {
            CategoryID = categoryID;
            Title = title;
            Parts = parts;
        }

        public int CategoryID { get; }

        public ObservableCollection<PartOption> Parts { get; }
    }
}
