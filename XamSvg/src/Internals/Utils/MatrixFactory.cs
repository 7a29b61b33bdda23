/*
 * Supplies new identity matrices, backed by Android, for code that works through IMatrix.
 */
using XamSvg.Shared.Utils;

namespace XamSvg.Internals.Utils
{
    public class MatrixFactory : IMatrixFactory
    {
        public IMatrix Create()
        {
            return new MatrixImpl();
        }
    }
}
