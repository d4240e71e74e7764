// Stand-in for the Xamarin.FFImageLoading package (FFImageLoading, .Work, .Cache) and
// Xamarin.FFImageLoading.Transformations (not served on this machine's NuGet). A UI library.
// The app only casts to LoadingPriority; it imports the other namespaces without using anything from them.
namespace FFImageLoading.Work
{
    public enum LoadingPriority
    {
        Normal = 0
    }
}

namespace FFImageLoading
{
    internal static class NamespaceMarker
    {
    }
}

namespace FFImageLoading.Cache
{
    internal static class NamespaceMarker
    {
    }
}

namespace FFImageLoading.Transformations
{
    internal static class NamespaceMarker
    {
    }
}
