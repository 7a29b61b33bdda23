// Stand-in for Rg.Plugins.Popup: a popup page is a ContentPage shown over the app's main page, kept apart from its modal stack as the platforms do; PopupNavigation keeps the stack of open popups.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty HasSystemPaddingProperty =
            BindableProperty.Create(nameof(HasSystemPadding), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(MoveAnimation), typeof(PopupPage));

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        public bool HasSystemPadding
        {
            get => (bool)GetValue(HasSystemPaddingProperty);
            set => SetValue(HasSystemPaddingProperty, value);
        }

        public MoveAnimation Animation
        {
            get => (MoveAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        /// <summary>
        /// A tap outside the popup's content (the host's stand-in for the platform's touch handler calls it).
        /// The popup closes when OnBackgroundClicked returns true.
        /// </summary>
        public async Task SendBackgroundClick()
        {
            if (OnBackgroundClicked())
                await PopupNavigation.Instance.RemovePageAsync(this, true);
        }

        protected virtual bool OnBackgroundClicked()
        {
            return CloseWhenBackgroundIsClicked;
        }
    }
}

namespace Rg.Plugins.Popup.Services
{
    using Rg.Plugins.Popup.Pages;

    public class PopupNavigation
    {
        public static PopupNavigation Instance { get; } = new PopupNavigation();

        readonly List<PopupPage> _popupStack = new List<PopupPage>();

        public IReadOnlyList<PopupPage> PopupStack => _popupStack;

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            return Device.InvokeOnMainThreadAsync(() =>
            {
                page.Parent = Application.Current.MainPage;
                _popupStack.Add(page);
                page.SendAppearing();
            });
        }

        public Task PopAsync(bool animate = true)
        {
            var page = _popupStack.LastOrDefault();
            return page == null ? Task.CompletedTask : RemovePageAsync(page, animate);
        }

        public async Task PopAllAsync(bool animate = true)
        {
            while (_popupStack.Count > 0)
                await PopAsync(animate);
        }

        /// <summary>
        /// Takes the popup off the stack.
        /// </summary>
        internal Task RemovePageAsync(PopupPage page, bool animate)
        {
            return Device.InvokeOnMainThreadAsync(() =>
            {
                if (!_popupStack.Remove(page))
                    return;
                page.SendDisappearing();
                page.Parent = null;
            });
        }
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public enum MoveAnimationOptions
    {
        Center,
        Bottom
    }

    /// <summary>
    /// How a popup slides in and out (durations in milliseconds); the platform renderer plays it.
    /// </summary>
    public class MoveAnimation
    {
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public bool HasBackgroundAnimation { get; set; } = true;
        public MoveAnimationOptions PositionIn { get; set; }
        public MoveAnimationOptions PositionOut { get; set; }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    // The app imports this namespace and calls nothing in it.
    static class Placeholder
    {
    }
}
