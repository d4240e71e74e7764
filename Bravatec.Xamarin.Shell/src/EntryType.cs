/*
 * Names four kinds of entry with fixed integer values 0 to 3.
 */
namespace Bravatec.Xamarin.Shell
{
    public enum EntryType
    {
        Allocation = 0,
        Comment = 1,
        Evidence = 2,
        Authorisation = 3
    }
}
