// Stand-in for the Microsoft.AppCenter package (not served on this machine's NuGet).
// AppCenter is enabled once the head (here the host) calls Start, as the Android head did.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        static readonly List<Type> started = new List<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            lock (started)
                started.AddRange(services);
        }

        public static Task<bool> IsEnabledAsync()
        {
            lock (started)
                return Task.FromResult(started.Count > 0);
        }

        internal static bool IsStarted(Type service)
        {
            lock (started)
                return started.Contains(service);
        }
    }
}
