/*
 * Pairs an identifier with a type identifier.
 */
namespace Bravatec.Xamarin.Shell
{
    public class JSONActions
    {
        public int Id;
        public int Type_Id;
    }
}
