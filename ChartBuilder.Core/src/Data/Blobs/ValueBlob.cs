/*
 * Base row for values kept once per type. The runtime type name is the primary key, so a table
 * holds at most one row for each type name.
 */
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Utility;
using System;
using SQLite;

namespace ChartBuilder.Core.Data.Blobs
{
    [Serializable]
    public abstract class ValueBlob<T> : IBlob where T : new()
    {
        [PrimaryKey]
        public string Type { get; set; }
        public byte[] Value { get; set; }
        public virtual void Initialize(T value)
        {
            Type = value.GetType().ToString();
            Value = BlobExtensions.SerializeObject(value);
        }
    }
}
