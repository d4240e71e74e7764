/*
 * An Entry subclass that adds no behaviour; FindCourse uses it as its search box.
 */
namespace Bravatec.Xamarin.Shell
{
    using global::Xamarin.Forms;

    public class CustomEntry : Entry
    {
        public CustomEntry()
        {
        }
    }
}
