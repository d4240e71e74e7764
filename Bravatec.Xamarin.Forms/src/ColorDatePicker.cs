/*
 * Extends the date picker with a plain, non-bindable text colour property.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    public class ColorDatePicker : DatePickerExtended
    {
        public Color TextColor { get; set; }
        public ColorDatePicker() { }
    }
}
