using System.Collections.Generic;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Text overrides by key (Options.TextConfig, read through DataManager.TextConfig(key, defaultValue))
    /// </summary>
    public static class TextConfig
    {
        /// <summary>
        /// No overrides: every caller falls back to its own default text
        /// </summary>
        public static Dictionary<string, string> Defaults()
        {
            // A new empty dictionary on each call, so entries one caller adds never reach another.
            return new Dictionary<string, string>();
        }
    }
}
