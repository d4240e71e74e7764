/*
 * A Picker subclass adding plain, non-bindable text and placeholder colour properties.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    public class PickerExtended : Picker
    {
        public Color TextColor { get; set; }
        public Color PlaceholderTextColor { get; set; }
    }
}
