/*
 * User name and position fields; both ids are nullable, so they may be absent.
 */
namespace Bravatec.Xamarin.Forms
{
    public class MultiUserInfo
    {
        public string Firstname;
        public string Surname;
        public string Position;
        public int? PositionId;
        public int? MultiUserId;
    }


}
