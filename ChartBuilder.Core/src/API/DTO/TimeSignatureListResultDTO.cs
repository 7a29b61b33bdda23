/*
 * List of time signature options from the API, started as an empty list rather than null.
 */
using System.Collections.Generic;

namespace ChartBuilder.Core.API.DTO
{
    public class TimeSignatureListResultDTO : ApiResultDTO
    {
        public TimeSignatureListResultDTO()
        {
            TimeSignatures = new List<TimeSignatureDTO>();
        }

        public List<TimeSignatureDTO> TimeSignatures { get; set; }
    }
}
