/*
 * A web view that relays pan gestures as PanUpdated events and holds a single string callback. The
 * callback is stored by RegisterCallbackAction, dropped by Cleanup, and called by InvokeAction.
 */
using System;
using Xamarin.Forms;

namespace ChartBuilder.XForms.Controls
{
    public class CustomWebView : WebView
    {
        public const string CALLBACK_NAME = "chartbuilder";

        public event EventHandler<PanUpdatedEventArgs> PanUpdated;

        /// <summary>
        /// A plain field rather than a bindable property, so IsScrollEnabled cannot be a binding
        /// target; it starts false.
        /// </summary>
        private bool _isScrollEnabled;

        public bool IsScrollEnabled
        {
            get => _isScrollEnabled;
            set
            {
                if (_isScrollEnabled == value)
                {
                    return;
                }

                _isScrollEnabled = value;
                OnPropertyChanged(nameof(IsScrollEnabled));
            }
        }

        public void OnPanUpdated(GestureStatus gesture, int gestureId, float totalX, float totalY)
        {
            // Wraps the gesture status, id and total offsets in a standard PanUpdatedEventArgs;
            // nothing is raised when no handler is attached.
            var args = new PanUpdatedEventArgs(gesture, gestureId, totalX, totalY);
            PanUpdated?.Invoke(this, args);
        }

        private Action<string> _action;

        /// <summary>
        /// Only one callback is held, so registering again replaces the previous one.
        /// </summary>
        public void RegisterCallbackAction(Action<string> callback)
        {
            _action = callback;
        }

        public void Cleanup()
        {
            _action = null;
        }

        public void InvokeAction(string data)
        {
            // Nothing is called if no callback is registered, if Cleanup has run, or if the data
            // is null or empty.
            if (_action == null || String.IsNullOrEmpty(data))
                return;

            _action(data);
        }
    }
}
