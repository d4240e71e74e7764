using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>  
    /// Class for plot colors and names  
    /// </summary>  
    class Status
    {
        public string Title { get; set; }
        public float Value { get; set; }
        /// <summary>
        /// Stored as a Xamarin.Forms Color value, not as text.
        /// </summary>
        public Color Hex { get; set; }
        public float Total { get; set; }

    }
}
