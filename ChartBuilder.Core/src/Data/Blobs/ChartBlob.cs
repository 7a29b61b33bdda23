/*
 * Stores a Chart as serialized bytes under its ID. It also copies the expiration date, language,
 * version and content type into plain columns, so SQLite can filter on them without deserializing
 * the chart.
 */
using ChartBuilder.Core.Domain;
using ChartBuilder.Core.Enum;
using System;


namespace ChartBuilder.Core.Data.Blobs
{
    public class ChartBlob : IdentityBlob<int, Chart>
    {
        public DateTime ExpirationDate { get; set; }
        public int ChartLanguageID { get; set; }
        public int Version { get; set; }
        public ChartContentType ChartType { get; set; }

        public override void Initialize(Chart value)
        {
            base.Initialize(value);
            ExpirationDate = value.ExpirationDate;
            ChartLanguageID = value.ChartLanguageID;
            Version = value.Version;
            ChartType = value.ChartType;
        } 
    }
}
