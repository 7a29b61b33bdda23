/*
 * Stores a Pdf as serialized bytes under its ID, with its LibraryID copied into a separate column.
 */
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.Data.Blobs
{
    public class PdfBlob : IdentityBlob<int, Pdf>
    {
        public int LibraryID { get; set; }
        public override void Initialize(Pdf value)
        {
            base.Initialize(value);
            LibraryID = value.LibraryID;
        }
    }
}
