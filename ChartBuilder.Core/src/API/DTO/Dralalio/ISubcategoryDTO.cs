using System;
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.API.DTO.Dralalio
{
    public interface ISubcategoryDTO
    {
        int ID { get; set; }
        string Name { get; set; }
        /// <summary>
        /// these will now only contain 120x120 versions of images
        /// to lessen devices memory footprint/usage
        /// </summary>
        [Obsolete("this is replaced by ImageUrlThumb properties")]
        string ImageUrl { get; set; }
        [Obsolete("this is replaced by ImageUrlFull properties")]
        string Image2xUrl { get; set; }

        string ImageUrlThumb { get; set; }

        string ImageUrlFull { get; set; }
    }
}
