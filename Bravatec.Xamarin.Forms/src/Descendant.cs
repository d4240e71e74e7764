/*
 * A plain record of a user's ids and name and contact details as public fields with no behaviour;
 * numbers default to 0 and strings to null.
 */
namespace Bravatec.Xamarin.Forms
{
    public class Descendant
    {
        public int MultiUserId;
        public int MultiId;
        public int Active;
        public int SiteId;
        public string Title;
        public string Firstname;
        public string Initials;
        public string Surname;
        public string Telephone;
        public string Mobile;
        public string Email;
        public string UserName;
        public string Position;
        public string HIDString;
        public string Parent;
    }
}
