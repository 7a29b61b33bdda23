/*
 * Exposes a read-only identifier of generic type T.
 */
namespace ChartBuilder.Core.Interfaces
{
    public interface IIdentity<T>
    {
        T ID { get; }
    }
}
