/*
 * Routing effect resolved to the platform effect registered as
 * "ChartBuilder.SafeAreaPaddingEffect".
 */
using Xamarin.Forms;

namespace ChartBuilder.XForms.Effects
{
    public class SafeAreaPaddingEffect : RoutingEffect
    {
        public SafeAreaPaddingEffect() : base("ChartBuilder.SafeAreaPaddingEffect")
        {
        }
    }
}
