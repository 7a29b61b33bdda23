/*
 * Routing effect resolved to the platform effect named "ChartBuilder.AutofillEffect", carrying an
 * autofill content Type.
 */
using ChartBuilder.Core.Enum;
using System;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Effects
{
    public class AutofillEffect : RoutingEffect
    {
        public AutofillEffect() : base("ChartBuilder.AutofillEffect")
        {
        }

        public AutofillContentType Type { get; set; }
    }
}
