/*
 * Web view renderer that connects page scripts, link handling and touch input to a CustomWebView.
 * Attaching an element registers a "chartbuilder" script interface, whose postMessage calls reach
 * the element's InvokeAction through JSBridge. It also installs a client that hands "chartbuilder"
 * URLs to another activity, and it enables JavaScript and DOM storage. Every touch on the native
 * view is also turned into a pan report for the element, with a random id per gesture and offsets
 * in device-independent units, while the touch still passes on to the page.
 */
using System;
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Webkit;
using ChartBuilder.Core;
using ChartBuilder.XForms.Controls;
using ChartBuilder.XForms.Droid.Controls;
using Java.Interop;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using static ChartBuilder.Core.App;

namespace ChartBuilder.XForms.Droid.Controls
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        private Random _randomGenerator;
        /// <summary>
        /// Shared across Down, Move and Up, so every report of one gesture carries the id chosen on
        /// Down.
        /// </summary>
        private int _gestureId;
        private float _startY;
        private float _startX;

        public CustomWebViewRenderer(Context context) : base(context)
        {
            _randomGenerator = new Random();
        }

        private CustomWebView WebView => Element as CustomWebView;

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control != null)
            {
                // The scroll bars follow IsScrollEnabled after any property change, not only that
                // one.
                Control.VerticalScrollBarEnabled = WebView.IsScrollEnabled;
                Control.HorizontalScrollBarEnabled = WebView.IsScrollEnabled;
            }
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.WebView> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                Control.RemoveJavascriptInterface("chartbuilder");
                Control.SetWebViewClient(null);
                (e.OldElement as CustomWebView)?.Cleanup();
            }

            if (e.NewElement != null)
            {
                // Page script reaches the bridge as the object named "chartbuilder" and calls its
                // postMessage method with a string.
                Control.AddJavascriptInterface(new JSBridge(this), "chartbuilder");
                Control.SetWebViewClient(new CustomWebViewClient(Context));
                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.DomStorageEnabled = true;
            }

            if (Control != null)
            {
                Control.Touch -= OnControlTouch;
                if (e.NewElement != null)
                {
                    Control.Touch += OnControlTouch;
                }
            }
        }

        private void OnControlTouch(object touchSender, Android.Views.View.TouchEventArgs touch)
        {
            HandlePanEvent(touch.Event);
            // Left unhandled so the web view still scrolls and still delivers the touch to
            // the page.
            touch.Handled = false;
        }

        private void HandlePanEvent(MotionEvent motionEvent)
        {
            var forceX = motionEvent.GetX();
            var forceY = motionEvent.GetY();

            var action = motionEvent.Action;
            if (action == MotionEventActions.Down)
            {
                _startY = forceY;
                _startX = forceX;
                _gestureId = _randomGenerator.Next();
                UpdatePanEvent(GestureStatus.Started);
            }
            else if (action == MotionEventActions.Move)
            {
                // Offsets from the Down point are divided by the screen density: a 300 pixel drag
                // on a density 3 screen reports 100.
                var totalX = (motionEvent.GetX() - _startX) / Context.Resources.DisplayMetrics.Density;
                var totalY = (motionEvent.GetY() - _startY) / Context.Resources.DisplayMetrics.Density;

                UpdatePanEvent(GestureStatus.Running, totalX, totalY);
            }
            else if (action == MotionEventActions.Up || action == MotionEventActions.Cancel)
            {
                // Up ends the gesture as Completed and Cancel as Canceled; both report zero
                // offsets.
                var gesture = action == MotionEventActions.Up ? GestureStatus.Completed : GestureStatus.Canceled;
                UpdatePanEvent(gesture);
            }
        }

        private void UpdatePanEvent(GestureStatus gesture, float totalX = 0, float totalY = 0)
        {
            WebView.OnPanUpdated(gesture, _gestureId, totalX, totalY);
        }
    }

    public class JSBridge : Java.Lang.Object
    {
        /// <summary>
        /// Held weakly so the script interface does not keep the renderer alive; once the renderer
        /// is collected, postMessage does nothing.
        /// </summary>
        readonly WeakReference<CustomWebViewRenderer> _customWebViewRenderer;

        public JSBridge(CustomWebViewRenderer customRenderer)
        {
            _customWebViewRenderer = new WeakReference<CustomWebViewRenderer>(customRenderer);
        }

        [JavascriptInterface]
        [Export("postMessage")]
        public void PostMessage(String data)
        {
            try
            {
                // Empty messages are dropped, and exceptions are logged instead of being thrown
                // back into the page's call.
                if (_customWebViewRenderer != null && _customWebViewRenderer.TryGetTarget(out CustomWebViewRenderer hybridRenderer) && !string.IsNullOrEmpty(data))
                {
                    if (hybridRenderer.Element is CustomWebView hybridWebView)
                    {
                        hybridWebView.InvokeAction(data);
                    }
                }
            }
            catch (Exception ex)
            {
                App.Logger().Error(ex, "Error trying to send data to web view via JSBridge");
            }
        }
    }

    public class CustomWebViewClient : WebViewClient
    {
        Context _context { get; }

        public CustomWebViewClient(Context context)
        {
            _context = context;
        }

        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, IWebResourceRequest request)
        {
            // A URL that starts with "chartbuilder" opens through an ACTION_VIEW intent, and
            // returning true stops the web view from loading it itself; other URLs get the default
            // handling.
            if (request.Url.ToString().StartsWith("chartbuilder"))
            {
                _context.StartActivity(new Intent(Intent.ActionView, request.Url));
                return true;
            }

            return base.ShouldOverrideUrlLoading(view, request);
        }

        [Obsolete("Deprecated in API 24")]
        public override bool ShouldOverrideUrlLoading(Android.Webkit.WebView view, string url)
        {
            if (url.StartsWith("chartbuilder"))
            {
                _context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));
                return true;
            }

            return base.ShouldOverrideUrlLoading(view, url);
        }
    }
}
