/*
 * Site identifiers, with UnKnown as the zero default value.
 */
namespace ChartBuilder.Core.Enum
{
    public enum Site
    {
        UnKnown,
        WelroDex,
        RehearsalMix,
        Secuencias,
        WelroDexBR,
        WelroDexFR
    }
}
