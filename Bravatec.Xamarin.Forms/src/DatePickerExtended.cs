/*
 * A DatePicker subclass with no added members; ColorDatePicker derives from it.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
    public class DatePickerExtended : DatePicker
    {
        public DatePickerExtended()
        {
            
        }
    }
}
