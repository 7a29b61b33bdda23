/*
 * Lists an annotation by ID, version and title; the two flags marked JsonIgnore are left out when
 * serialized with Newtonsoft.Json.
 */
using System;
using ChartBuilder.Core.Interfaces;
using Newtonsoft.Json;

namespace ChartBuilder.Core.Domain
{
    public class AnnotationListItem : IIdentity<int>
    {
        public int ID { get; set; }
        public int Version { get; set; }
        public string Title { get; set; }

        [JsonIgnore]
        public bool IsNewVersionAvailable { get; set; }

        [JsonIgnore]
        public bool HasLocalChanges { get; set; }        
    }
}
