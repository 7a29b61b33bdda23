/*
 * Feeds Wi-Fi state to the status bar service. On API 29 and later it registers a network callback
 * for Wi-Fi networks that are not VPNs; the callback passes the connection's WifiInfo on
 * capability changes and null when the network is lost. On older versions a one-second timer
 * instead calls the status bar service with null on each tick. Static Register and Unregister
 * drive one shared instance.
 */
using System;
using System.Timers;
using Android.Net;
using Android.Net.Wifi;
using ChartBuilder.Core;
using ChartBuilder.XForms.Droid.Services;
using GalaSoft.MvvmLight.Ioc;
using Class = Java.Lang.Class;
using Platform = Xamarin.Essentials.Platform;

namespace ChartBuilder.XForms.Droid.Managers
{
	public class WifiStateManager
	{
		private static WifiStateManager _instance { get; set; }
		
		private ConnectivityManager _connectivityManager { get; set; }
		private WifiCallback _callback { get; set; }
		private Timer _timer { get; set; }
		private readonly IAndroidStatusBarService _statusBarService;

		public WifiStateManager()
		{
			_statusBarService = SimpleIoc.Default.GetInstance<IAndroidStatusBarService>();
		}

		public static void Register()
		{
			if (_instance == null)
			{
				_instance = new WifiStateManager();
			}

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
				// Greater than 28 means API 29 or later, where NetworkCapabilities carries
				// TransportInfo.
				if ((int)Android.OS.Build.VERSION.SdkInt > 28)
				{
					if (_connectivityManager is null)
					{
						_connectivityManager = (ConnectivityManager)Platform.CurrentActivity.GetSystemService(Class.FromType(typeof(ConnectivityManager)));
					}

					var request = new NetworkRequest.Builder()
						.AddTransportType(TransportType.Wifi)!
						.AddCapability(NetCapability.NotVpn)!
						.Build();

					if (_callback is null)
					{
						var callback = new WifiCallback(OnWifiChanged);
						_connectivityManager.RegisterNetworkCallback(request, callback);
						_callback = callback;
					}
				}
				else
				{
					// The timer and its handler are created once and reused, so repeated Register
					// calls restart the same timer without adding more handlers.
					if (_timer is null)
					{
						_timer = new Timer(1000);
						_timer.Elapsed += (object o, ElapsedEventArgs e) => { OnWifiChanged(null); };
					}

					_timer.Start();
				}
			}
			catch(Exception ex)
			{
				App.Logger().Error(ex, "Failed to register ConnectivityManager callback");
			}
		}

		private void UnregisterImpl()
		{
			try
			{
				if (_callback != null)
				{
					_connectivityManager.UnregisterNetworkCallback(_callback);
					_callback = null;
				}

				if (_timer != null)
				{
					// The timer is stopped, not disposed, so the next Register can start it again.
					_timer.Stop();
				}
			}
			catch (Exception ex)
			{
				App.Logger().Error(ex, "Failed to unregister ConnectivityManager callback");
			}
		}

		private void OnWifiChanged(WifiInfo wifiInfo)
		{
			_statusBarService.UpdateWifi(wifiInfo);
        }
    }

	public class WifiCallback : ConnectivityManager.NetworkCallback
    {
		private Action<WifiInfo> _onChanged { get;  }

		public WifiCallback(Action <WifiInfo> onChanged)
		{
			_onChanged = onChanged;
		}

		public override void OnCapabilitiesChanged(Network network, NetworkCapabilities networkCapabilities)
		{
			base.OnCapabilitiesChanged(network, networkCapabilities);

			// This is null when the transport info is absent or is not Wi-Fi info.
			var wifiInfo = networkCapabilities.TransportInfo as WifiInfo;
			_onChanged(wifiInfo);
		}

		public override void OnLost(Network network)
		{
			App.Logger().Trace("Wifi network connectivity lost");

			_onChanged(null);
		}
	}
}
