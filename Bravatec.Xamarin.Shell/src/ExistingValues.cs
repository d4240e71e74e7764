/*
 * Pairs a string value with an integer type identifier in a plain settable data holder without
 * logic.
 */
namespace Bravatec.Xamarin.Shell
{
    internal class ExistingValues
    {
        public string Value { get; set; }
        public int Type_Id { get; set; }
    }
}
