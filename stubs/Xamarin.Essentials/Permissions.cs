// Stand-in for Xamarin.Essentials' Permissions: only imported (using static) by the app, which asks for no permission.
namespace Xamarin.Essentials
{
    public static class Permissions
    {
    }
}
