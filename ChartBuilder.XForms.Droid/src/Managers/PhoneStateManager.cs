/*
 * Feeds the cellular signal level to the status bar service. Static Register and Unregister manage
 * one shared instance. Registering checks for telephony hardware and then subscribes for signal
 * updates, through TelephonyCallback on API 31 and later or through PhoneStateListener below that;
 * a device without telephony gets -1 right away. All updates end in UpdateSignalStrength, which
 * sends -1 for a null reading and otherwise passes the level on only when it differs from the last
 * one sent.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Telephony;
using ChartBuilder.Core;
using ChartBuilder.XForms.Droid.Services;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.Droid.Managers
{
    public class PhoneStateManager
    {
        private static PhoneStateManager _instance { get; set; }

        private readonly IAndroidStatusBarService _statusBarService;
        private TelephonyManager _telephonyManager { get; set; }
        private TelephonyCallback _callback { get; set; }
        private PhoneSignalStrengthListener _listener { get; set; }
        /// <summary>
        /// -1 means nothing has been sent yet, so the first real level, 0 or above, always differs
        /// and is pushed.
        /// </summary>
        private int _lastLevel { get; set; } = -1;
        private bool _deviceHasCellular { get; set; }

        public PhoneStateManager()
        {
            _statusBarService = SimpleIoc.Default.GetInstance<IAndroidStatusBarService>();
        }

        public static void Register()
        {
            if (_instance == null)
            {
                _instance = new PhoneStateManager();
            }

            // This runs on every call, not just the first, so the instance subscribes again after
            // an Unregister.
            _instance.RegisterImpl();
        }

        public static void Unregister()
        {
            if (_instance != null)
            {
                _instance.UnregisterImpl();
            }
        }

        private void RegisterImpl()
        {
            try
            {
                _deviceHasCellular = Platform.CurrentActivity.PackageManager.HasSystemFeature("android.hardware.telephony");

                if (_deviceHasCellular)
                {
                    if (_telephonyManager is null)
                    {
                        _telephonyManager = (TelephonyManager)Platform.CurrentActivity.GetSystemService(Java.Lang.Class.FromType(typeof(TelephonyManager)));
                    }

                    if ((int)Build.VERSION.SdkInt >= 31) // Build.VERSION_CODES.S
                    {
                        if (_callback is null)
                        {
                            var callback = new TelephonySignalStrengthCallback(UpdateSignalStrength);
                            // The main executor delivers the callbacks on the UI thread.
                            _telephonyManager.RegisterTelephonyCallback(Platform.CurrentActivity.MainExecutor, callback);
                            _callback = callback;
                        }
                    }
                    else if (_listener is null)
                    {
                        _listener = new PhoneSignalStrengthListener(UpdateSignalStrength);
                        // ServiceState is requested along with signal strength so the listener can
                        // hide the icon when there is no usable service and can judge whether its
                        // first signal reading counts.
                        _telephonyManager.Listen(_listener, PhoneStateListenerFlags.SignalStrengths | PhoneStateListenerFlags.ServiceState);
                    }
                }
                else
                {
                    _statusBarService.UpdateCellular(-1);
                }
            }
            catch (Exception ex)
            {
                App.Logger().Error(ex, "Failed to register TelephonyManager listener/callback");
            }
        }

        private void UnregisterImpl()
        {
            try
            {
                if (_deviceHasCellular)
                {
                    // Resetting to -1 makes the first reading after the next Register be sent even
                    // if the level has not changed.
                    _lastLevel = -1;

                    if (_callback != null)
                    {
                        _telephonyManager.UnregisterTelephonyCallback(_callback);
                        _callback = null;
                    }
                    else if (_listener != null)
                    {
                        _telephonyManager.Listen(_listener, PhoneStateListenerFlags.None);
                        _listener = null;
                    }
                }
            }
            catch (Exception ex)
            {
                App.Logger().Error(ex, "Failed to unregister TelephonyManager listener/callback");
            }
        }

        private void UpdateSignalStrength(SignalStrength signalStrength)
        {
            if (signalStrength is null)
            {
                _lastLevel = -1;
                _statusBarService.UpdateCellular(-1);
                return;
            }

            // Example: readings of 3, 3, 2 send 3 and then 2; the second 3 is dropped.
            if (signalStrength.Level != _lastLevel)
            {
                _lastLevel = signalStrength.Level;
                _statusBarService.UpdateCellular(signalStrength.Level);
            }
        }
    }

    public class TelephonySignalStrengthCallback : TelephonyCallback, TelephonyCallback.ISignalStrengthsListener
    {
        public TelephonySignalStrengthCallback(Action<SignalStrength> onChanged)
        {
            OnChanged = onChanged;
        }

        public Action<SignalStrength> OnChanged { get; }
        public void OnSignalStrengthsChanged(SignalStrength signalStrength) => OnChanged(signalStrength);
    }

    public class PhoneSignalStrengthListener : PhoneStateListener
    {
        public PhoneSignalStrengthListener(Action<SignalStrength> onChanged)
        {
            OnChanged = onChanged;
        }

        public Action<SignalStrength> OnChanged { get; }
        /// <summary>
        /// Holds the first service state seen, used only to decide whether the very first signal
        /// reading is forwarded.
        /// </summary>
        private PhoneState? _initialState { get; set; }
        private bool _signalStrengthInitialized { get; set; }

        public override void OnServiceStateChanged(ServiceState serviceState)
        {
            base.OnServiceStateChanged(serviceState);

            if (_initialState is null)
            {
                _initialState = serviceState.State;
            }

            // States other than in-service and out-of-service, such as emergency-only or
            // power-off, send null, which the manager turns into -1.
            if (serviceState.State != PhoneState.InService && serviceState.State != PhoneState.OutOfService)
            {
                App.Logger().Trace($"Phone service state changed ({serviceState.State}). Icon should be hidden.");
				OnChanged(null);
			}
		}

        public override void OnSignalStrengthsChanged(SignalStrength signalStrength)
        {
            base.OnSignalStrengthsChanged(signalStrength);

            // The first reading is forwarded only if the first service state was in-service or
            // out-of-service; if no service state arrived before it, _initialState is null and the
            // reading is dropped. Every later reading is forwarded.
            if (!_signalStrengthInitialized)
            {
                _signalStrengthInitialized = true;
                if (_initialState is PhoneState.InService or PhoneState.OutOfService)
                {
                    OnChanged(signalStrength);
                }
            }
            else
            {
                OnChanged(signalStrength);
            }
        }
    }
}
