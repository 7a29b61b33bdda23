/*
 * Result with an IEnumerable of Pdf. Payload is not preset, so it starts null.
 */
using ChartBuilder.Core.Domain;
using System.Collections.Generic;

namespace ChartBuilder.Core.LogicResults
{
    public class PdfListResult : LogicResult<IEnumerable<Pdf>>
    {
    }
}
