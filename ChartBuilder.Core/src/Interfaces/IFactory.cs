/*
 * Generic factory contract whose single Create method returns a T.
 */
namespace ChartBuilder.Core.Interfaces
{
    public interface IFactory<T>
    {
        T Create();


    }
}
