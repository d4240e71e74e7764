using FFImageLoading.Svg.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// The icons of one footer item (Options.l_FooterIcons)
    /// </summary>
    public class FooterIcons
    {
        public string FooterTerm { get; set; }

        public SvgImageSource LocalSource { get; set; }

        /// <summary>
        /// Icon shown while this footer item is not the selected one.
        /// </summary>
        public SvgImageSource UnselectedLocalSource { get; set; }
    }
}
