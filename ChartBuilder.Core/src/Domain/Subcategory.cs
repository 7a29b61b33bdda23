/*
 * Base for catalog entries such as songs and themes, holding ID, name, image URLs and a
 * subcategory type.
 */
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Domain
{
    public abstract class Subcategory : IIdentity<int>
    {
        public int ID { get; set; }
        public string Name { get; set; }

        [System.Obsolete ("this is replaced by ImageUrlThumb property")]
        public string ImageUrl { get; set; }

        [System.Obsolete ("this is replaced by ImageUrlFull property")]
        public string Image2xUrl { get; set; }
        /// <summary>
        /// Only derived classes set the type, as Song and Theme do in their constructors.
        /// </summary>
        public SubcategoryType SubcategoryType { get; protected set; }
        public string ImageUrlThumb { get; set; }
        public string ImageUrlFull { get; set; }
    }
}
