// Stand-in for the Xamarin.Forms package (not served by the package feeds here).
// The project imports these namespaces (Xaml, Internals, PlatformConfiguration...) without calling anything
// platform-specific in them; each holds only a small type so the imports resolve (Internals: ForEach is called).
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions
    {
        Skip = 1,
        Compile = 2,
    }
}

namespace Xamarin.Forms.Internals
{
    [AttributeUsage(AttributeTargets.All)]
    public sealed class PreserveAttribute : Attribute
    {
        public bool AllMembers;
        public bool Conditional;
    }

    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
        {
            foreach (T item in enumeration)
                action(item);
        }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    public sealed class Android
    {
    }
}

namespace Xamarin.Forms.PlatformConfiguration.AndroidSpecific
{
    public enum WindowSoftInputModeAdjust
    {
        Pan,
        Resize,
        Unspecified,
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public enum StatusBarHiddenMode
    {
        Default,
        True,
        False,
    }
}
