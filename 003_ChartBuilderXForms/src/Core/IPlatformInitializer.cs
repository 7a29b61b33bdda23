/*
 * A single-method contract. Implementers run their setup when Init is called.
 */
namespace ChartBuilder.XForms.Core
{
    public interface IPlatformInitializer
    {
        void Init();
    }
}
