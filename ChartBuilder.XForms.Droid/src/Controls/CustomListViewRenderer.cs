/*
 * Provides an Android list view that can stop taking over touch gestures, and a renderer that
 * links it to a CustomListView. The renderer creates the native list with the element's
 * IsScrollEnabled and keeps that flag in sync on property change. On every scroll it reports the
 * first visible row and whether that row is fully shown. While the selection mode is None, it
 * swaps the row selector for a transparent one.
 */
using System;
using System.ComponentModel;
using Android.Content;
using ChartBuilder.Core;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Droid.Controls;
using Android.Views;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using AText = Android.Text;
using AGraphics = Android.Graphics;
using ADrawables = Android.Graphics.Drawables;
using static ChartBuilder.Core.App;

namespace ChartBuilder.XForms.Droid.Controls
{
    public class CustomNativeListView : Android.Widget.ListView
    {
        public CustomNativeListView(Context context) : base(context)
        {
            ScrollEnabled = true;
        }

        public bool ScrollEnabled { get; set; }

        /// <summary>
        /// When scrolling is off, the list never intercepts touches, so a gesture that starts over
        /// a row stays with that row's views and is not turned into a scroll by the list.
        /// </summary>
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            if (ScrollEnabled == false)
                return false;

            return base.OnInterceptTouchEvent(ev);
        }
    }

    public class CustomListViewRenderer : ListViewRenderer
    {
        ADrawables.Drawable _selectorDrawable;
        private CustomListView _customListView => Element as CustomListView;
        private CustomNativeListView _nativeListView => Control as CustomNativeListView;

        public CustomListViewRenderer(Context context) : base(context)
        {
        }

        protected override Android.Widget.ListView CreateNativeControl()
        {
            // Sets the native flag from the element at creation; later changes arrive through
            // OnElementPropertyChanged.
            return new CustomNativeListView(Context) { ScrollEnabled = _customListView.IsScrollEnabled };
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.ListView> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement != null && Control != null)
            {
                Control.Scroll -= Control_Scroll;
            }
            if (e.NewElement != null && Control != null)
            {
                UpdateSelectionMode();
                Control.Scroll -= Control_Scroll;
                Control.Scroll += Control_Scroll;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Control != null)
            {
                Control.Scroll -= Control_Scroll;
            }
            base.Dispose(disposing);
        }

        private void Control_Scroll(object sender, AbsListView.ScrollEventArgs e)
        {
            if (_customListView != null)
            {
                try
                {
                    // Reports one row before the first visible one, clamped at zero:
                    // FirstVisibleItem 5 gives 4, while 0 and 1 both give 0.
                    _customListView.FirstVisibleIndex = e.FirstVisibleItem == 0 ? 0 : e.FirstVisibleItem - 1;
                    _customListView.FirstVisibleIndexCompletelyVisible = true;

                    // With more than one child on screen, a first child whose top lies above the
                    // list's top edge is partly scrolled out, so the flag is cleared.
                    if (Control.ChildCount > 1 && Control.GetChildAt(0).Top < 0)
                    {
                        _customListView.FirstVisibleIndexCompletelyVisible = false;
                    }
                }
                catch (Exception ex)
                {
                    App.Logger().Error(ex, "Error trying to select first visible index of scrollview");
                }
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            switch (e.PropertyName)
            {
                case nameof(Xamarin.Forms.ListView.SelectionMode):
                    UpdateSelectionMode();
                    break;
                case nameof(CustomListView.IsScrollEnabled):
                    _nativeListView.ScrollEnabled = _customListView.IsScrollEnabled;
                    break;
            }
        }

        void UpdateSelectionMode()
        {
            if (_customListView != null && _nativeListView != null)
            {
                switch (_customListView.SelectionMode)
                {
                    case ListViewSelectionMode.None:
                        // The current selector is kept so that switching back to Single can
                        // restore it.
                        _selectorDrawable = _nativeListView.Selector;
                        _nativeListView.Selector = new ADrawables.ColorDrawable(AGraphics.Color.Transparent);
                        break;
                    case ListViewSelectionMode.Single:
                        // If the mode becomes Single before any None, nothing is stored and the
                        // existing selector stays.
                        if (_selectorDrawable != null)
                        {
                            _nativeListView.Selector = _selectorDrawable;
                        }
                        break;
                }
            }
        }
    }
}
