using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class AnnotationListResultDTO : ApiResultDTO
    {
        public AnnotationListResultDTO()
        {
            Annotations = new List<AnnotationListItemDTO>();
        }

        public List<AnnotationListItemDTO> Annotations { get; set; }
    }
}
