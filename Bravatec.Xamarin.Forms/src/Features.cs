/*
 * Holds a name, a description and a Xamarin.Forms ImageSource as public fields.
 */
namespace Bravatec.Xamarin.Forms
{
    public class Features
    {
        public string Name;
        public string Description;
        public global::Xamarin.Forms.ImageSource img_Source;
    }
}
