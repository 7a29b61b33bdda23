/*
 * Declares the keyboard-height event the service interface requires; the class holds no other
 * state and its constructor does no setup.
 */
using System;
using Android.Graphics;
using Android.Runtime;
using Android.Views;
using ChartBuilder.Core.Interfaces;
using ChartBuilder.Core.Services;
using Xamarin.Essentials;

namespace ChartBuilder.XForms.Droid.Services
{
    public class KeyboardService : IKeyboardService
    {
        public event EventHandler<double> KeyboardHeightChanged;

        public KeyboardService()
        {
        }
    }
}
