// Stand-in for the Xamarin.CommunityToolkit namespaces the app imports without using anything in them.
namespace Xamarin.CommunityToolkit.Extensions
{
    // The app imports this namespace and calls nothing in it.
    static class Placeholder
    {
    }
}

namespace Xamarin.CommunityToolkit.UI.Views
{
    // The app imports this namespace and calls nothing in it.
    static class Placeholder
    {
    }
}

namespace Xamarin.CommunityToolkit.UI.Views.Options
{
    // The app imports this namespace and calls nothing in it.
    static class Placeholder
    {
    }
}
