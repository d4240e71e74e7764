/*
 * Holds a short status value for a comment id, with a creation date and id.
 */
using System;

namespace Bravatec.Xamarin.Forms
{
    public class AuthorisationAssignCommentStatus
    {
        public DateTime Create_Date;
        public int Id;
        public int Create_Id;
        public long Comment_Id;
        public short Status;
    }

}
