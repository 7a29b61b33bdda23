/*
 * Result listing SectionInfo entries, created with an empty list as Payload.
 */
using ChartBuilder.Core.Domain;
using System.Collections.Generic;

namespace ChartBuilder.Core.LogicResults
{
    public class SectionListResult : LogicResult<List<SectionInfo>>
    {
        public SectionListResult()
        {
            Payload = new List<SectionInfo>();
        }
    }
}
