/*
 * Adds to the Pdf repository a lookup of all PDFs for one library ID.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ChartBuilder.Core.Domain;

namespace ChartBuilder.Core.Data
{
    public interface IPdfRepository : IRepository<Pdf>
    {
        Task<IEnumerable<Pdf>> GetAllAsync(int libraryID);
    }
}
