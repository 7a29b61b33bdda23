/*
 * Language record with an integer ID, an abbreviation and a full name.
 */
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Domain
{
    public class Language : IIdentity<int>
    {
        public int ID { get; set; }
        public string Abbreviation { get; set; }
        public string FullName { get; set; }
    }
}
