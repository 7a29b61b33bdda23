/*
 * Subcategory whose constructor tags every instance with SubcategoryType.Genres.
 */
using ChartBuilder.Core.Enum;
using System.Xml.Serialization;

namespace ChartBuilder.Core.Domain
{
    public class Genre : Subcategory
    {
        public Genre()
        {
            SubcategoryType = SubcategoryType.Genres;
        }
    }
}
