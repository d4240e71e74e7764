/*
 * Holds one comment on an authorisation assignment as public fields: text, creation date and id,
 * first name, surname, short status code and archived flag.
 */
using System;

namespace Bravatec.Xamarin.Forms
{
    public class AuthorisationAssignComment
    {
        public DateTime Create_Date;
        public decimal AuthorisationAssignId;
        public int Id;
        public int Create_Id;
        public int Comment_Id;
        public string Comment;
        public string Firstname;
        public string Surname;
        public bool Archived;
        public short Status;
    }

}
