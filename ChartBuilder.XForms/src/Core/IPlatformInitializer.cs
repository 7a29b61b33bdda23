/*
 * A single-method contract. Implementers run their setup when Init is called.
 */
namespace ChartBuilder.XForms
{
    public interface IPlatformInitializer
    {
        void Init();
    }
}
