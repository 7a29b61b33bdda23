/*
 * Calls SetBackgroundAttributes once base setup has created the native editor, and only when a new
 * Editor is being attached; a detach with no new element does nothing.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Text.Style;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Droid.Controls;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ChartBuilder.XForms.Droid.Controls
{
    public partial class CustomEditorRenderer : EditorRenderer
    {
        public CustomEditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) { return; }

            SetBackgroundAttributes();
        }
    }
}
