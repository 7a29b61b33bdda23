/*
 * Android renderer for CustomSearchBar that tints the search icon with IconColor and paints the
 * inner search plate with BackgroundColor. It finds both framework views by resource name at run
 * time. Both are applied when an element attaches, and later IconColor changes retint only the
 * icon.
 */
using Android.Content;
using Android.Graphics;
using Android.Widget;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Droid.Controls;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AndroidApp = Android.App;

[assembly: ExportRenderer(typeof(CustomSearchBar), typeof(CustomSearchBarRenderer))]
namespace ChartBuilder.XForms.Droid.Controls
{
    public class CustomSearchBarRenderer : SearchBarRenderer
    {
        public CustomSearchBarRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<SearchBar> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null)
                return;
            UpdateIconColor();
            UpdateBackgroundColor();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == CustomSearchBar.IconColorProperty.PropertyName)
            {
                UpdateIconColor();
            }
        }

        private CustomSearchBar CustomElement => (CustomSearchBar)Element;
        private void UpdateIconColor()
        {
            var searchView = Control;

            // GetIdentifier returns 0 when no such id exists, and the icon is then left as it is.
            var searchIconId = searchView.Resources.GetIdentifier("android:id/search_mag_icon", null, null);

            if (searchIconId > 0)
            {
                (searchView.FindViewById(searchIconId) as ImageView).SetColorFilter(CustomElement.IconColor.ToAndroid(), PorterDuff.Mode.SrcIn);
            }
        }

        /// <summary>
        /// The base renderer calls this as well when it applies the background, so after the base
        /// paints the control, the plate inside it is given the same BackgroundColor.
        /// </summary>
        protected override void UpdateBackgroundColor()
        {
            base.UpdateBackgroundColor();
            var searchView = Control;
            if (searchView != null)
            {
                var searchPlateId = searchView.Context.Resources.GetIdentifier("android:id/search_plate", null, null);
                searchView.FindViewById(searchPlateId).SetBackgroundColor(CustomElement.BackgroundColor.ToAndroid());
            }
        }
    }
}
