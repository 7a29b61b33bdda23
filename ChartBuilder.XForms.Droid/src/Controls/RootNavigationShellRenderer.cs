/*
 * Shell renderer whose tab bars return to the first page when the current tab is tapped again.
 * Every shell item gets the custom item renderer, which pops the section to its root on the main
 * thread. For the "browse" route it then sends a ResetBrowsePageMessage.
 */
using System;
using Android.Content;
using ChartBuilder.Core;
using ChartBuilder.XForms.Messages;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace ChartBuilder.XForms.Droid.Controls
{
    public class RootNavigationShellRenderer : ShellRenderer
    {
        public RootNavigationShellRenderer(Context context) : base(context)
        {
        }

        protected override IShellItemRenderer CreateShellItemRenderer(ShellItem shellItem)
        {
            return new RootNavigationShellItemRenderer(this);
        }
    }

    public class RootNavigationShellItemRenderer : ShellItemRenderer
    {
        public RootNavigationShellItemRenderer(IShellContext shellContext) : base(shellContext)
        {
        }

        protected override void OnTabReselected(ShellSection shellSection)
        {
            // Reselecting a tab that has no presented page does nothing, and the base reselect
            // handling is never called.
            if (((IShellSectionController)shellSection).PresentedPage != null)
            {
                Xamarin.Forms.Device.BeginInvokeOnMainThread(async () => {
                    await shellSection?.Navigation.PopToRootAsync();
                    if (shellSection.Route == "browse") App.Messenger.Send(new ResetBrowsePageMessage());
                });
            }
        }
    }
}
