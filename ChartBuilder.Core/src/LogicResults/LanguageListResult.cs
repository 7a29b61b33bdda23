/*
 * Result listing Language values, created with an empty list as Payload.
 */
using ChartBuilder.Core.Domain;
using System.Collections.Generic;

namespace ChartBuilder.Core.LogicResults
{
    public class LanguageListResult : LogicResult<List<Language>>
    {
        public LanguageListResult()
        {
            Payload = new List<Language>();
        }
    }
}
