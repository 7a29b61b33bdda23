/*
 * A musical key identified by both ID and Name. Equals requires both to match, and GetHashCode
 * combines both with the usual 17/23 multiply-and-add pattern, so equal keys hash alike.
 */
using ChartBuilder.Core.Interfaces;

namespace ChartBuilder.Core.Domain
{
    public class Key : IIdentity<int>
    {
        public int ID { get; set; }
        public string Name { get; set; }

        public override bool Equals(object obj)
        {
            var otherKey = obj as Key;

            return otherKey != null && otherKey.ID == ID && otherKey.Name == Name;
        }

        public override int GetHashCode()
        {
            unchecked // Overflow is fine, just wrap
            {
                int hash = 17;
                hash = hash * 23 + ID.GetHashCode();
                // A null Name throws here, although Equals accepts two null names as equal.
                hash = hash * 23 + Name.GetHashCode();
                return hash;
            }
        }
    }
}
