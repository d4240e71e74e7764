// Stand-in for the Microsoft.AppCenter.Crashes package (not served on this machine's NuGet).
// Errors are not sent anywhere: TrackError writes them to the console (standard error).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static Task<bool> IsEnabledAsync()
        {
            return Task.FromResult(AppCenter.IsStarted(typeof(Crashes)));
        }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine("[AppCenter.Crashes] " + exception);
            if (properties != null)
                foreach (var p in properties)
                    Console.Error.WriteLine("[AppCenter.Crashes]   " + p.Key + " = " + p.Value);
        }
    }
}
