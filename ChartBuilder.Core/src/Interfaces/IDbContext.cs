/*
 * Pairs an integer ID with the ContextType it belongs to.
 */
using ChartBuilder.Core.Enum;

namespace ChartBuilder.Core.Interfaces
{
    public interface IDbContext
    {
        int ID { get; }
        ContextType Context { get; }
    }
}
