/*
 * Wraps raw bytes exposed through a read-only Value property.
 */
namespace ChartBuilder.Core.Interfaces
{
    public interface IBlob
    {
        byte[] Value { get; }
    }
}
