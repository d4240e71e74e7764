/*
 * A data record holding an integer id, a description and an integer status.
 */
namespace Bravatec.Xamarin.Shell
{
    class MailingAddress
    {
        public int Id { get; set; }
        public string Description { get; set; }
        public int Status { get; set; }
    }
}
