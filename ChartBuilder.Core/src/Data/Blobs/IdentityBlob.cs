/*
 * Base row for entities that have an ID. The ID is the SQLite primary key, and the whole entity is
 * kept as serialized bytes.
 */
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Utility;
using SQLite;
using System;

namespace ChartBuilder.Core.Data.Blobs
{
    [Serializable]
    public abstract class IdentityBlob<TId, TValue> : IBlob
        where TValue : IIdentity<TId>, new()
    {

        [PrimaryKey]
        public virtual TId ID { get; set; }
        public string Type { get; set; }
        public byte[] Value { get; set; }

        public virtual void Initialize(TValue value)
        {
            ID = value.ID;
            // The runtime type is recorded, and it may be a subclass of TValue.
            Type = value.GetType().ToString();
            Value = BlobExtensions.SerializeObject(value);
        }
    }
}
