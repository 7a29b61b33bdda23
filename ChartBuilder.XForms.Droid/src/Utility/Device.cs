/*
 * Reports Android device facts to shared code: form factor, screen size, orientation, clipboard,
 * main-thread dispatch and whether the app came from a listed installer. Screen size is read once
 * in the constructor, while idiom, orientation and install source are recomputed on each read.
 * Clipboard is fetched from the SimpleIoc container on every access.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using ChartBuilder.Core;
using ChartBuilder.Core.Enum;
using ChartBuilder.Core.Interfaces;
using GalaSoft.MvvmLight.Ioc;
using Xamarin.Essentials;
using DeviceIdiom = ChartBuilder.Core.Enum.DeviceIdiom;
namespace ChartBuilder.XForms.Droid.Utility
{
    public class Device : IDevice
    {
        public Device()
        {
            // Captured at construction, so a later rotation does not change the stored width and
            // height.
            ScreenDimensions = ResolveScreenDimensions();
        }

        public DeviceIdiom Idiom
        {
            get
            {
                if (global::Xamarin.Forms.Device.Idiom == global::Xamarin.Forms.TargetIdiom.Phone)
                {
                    return DeviceIdiom.Phone;
                }

                if (global::Xamarin.Forms.Device.Idiom == global::Xamarin.Forms.TargetIdiom.Tablet)
                {
                    return DeviceIdiom.Tablet;
                }

                // Any idiom other than phone or tablet, such as TV or watch, maps to Desktop.
                return DeviceIdiom.Desktop;
            }
        }

        public Size ScreenDimensions { get; }

        public IClipboard Clipboard => SimpleIoc.Default.GetInstance<IClipboard>();

        public DeviceOrientation Orientation => ResolveOrientation();

        public bool SupportsBlurEffects => true;

        public void BeginInvokeOnMainThread(Action action)
        {
            MainThread.BeginInvokeOnMainThread(action);
        }

        public bool IsRunningInProduction { 
            get {
                return ResolveIsRunningInProduction();
            } 
        }

        public bool IsiOS => false;

        public bool IsAndroid => true;

        private bool ResolveIsRunningInProduction()
        {
            var receipts = new List<string> {
                "com.android.vending", // Google Play
                "com.google.android.feedback"
            };

            var context = global::Xamarin.Essentials.Platform.CurrentActivity.ApplicationContext;

            // API level 30 and above read the installer from the install source info; older levels
            // use the per-package installer name call.
            string installer = (int)Build.VERSION.SdkInt >= 30 ?
                context.PackageManager.GetInstallSourceInfo(context.PackageName).InstallingPackageName :
                context.PackageManager.GetInstallerPackageName(context.PackageName);

            // A null installer, or any installer not in the list, gives false.
            return installer != null && receipts.Contains(installer);
        }

        private DeviceOrientation ResolveOrientation()
        {
            // Only Landscape maps to Landscape; Portrait and Unknown both report Portrait.
            if (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape)
            {
                return DeviceOrientation.Landscape;
            }

            return DeviceOrientation.Portrait;
        }

        private Size ResolveScreenDimensions()
        {
            var width = (float)DeviceDisplay.MainDisplayInfo.Width;
            var height = (float)DeviceDisplay.MainDisplayInfo.Height;
            return new Size(width, height);
        }
    }
}
