/*
 * Returns the device model name unchanged, with no mapping to a friendlier name.
 */
using Android.Content.PM;
using Android.OS;
using ChartBuilder.Core.Interfaces;


namespace ChartBuilder.XForms.Droid.Services
{
	public class FriendlyDeviceModelNameService : IFriendlyDeviceModelNameService
	{
		public string ToFriendlyName(string modelName)
		{
			return modelName;
		}

	}
}
