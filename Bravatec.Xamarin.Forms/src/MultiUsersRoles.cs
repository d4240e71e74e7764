using System;

namespace Bravatec.Xamarin.Forms
{
    public class MultiUsersRoles
    {
        public int MultiUserRoleId; // MultiUserRoleId (Primary key)
        public int MultiUserId; // MultiUserId
        public int RoleId; // RoleId
        public System.DateTime? AssignedDate; // AssignedDate
        /// <summary>
        /// CeasedDate may be null. Nothing here checks that it falls after AssignedDate.
        /// </summary>
        public System.DateTime? CeasedDate; // CeasedDate
        public int? CreateId; // CreateId
    }
}
