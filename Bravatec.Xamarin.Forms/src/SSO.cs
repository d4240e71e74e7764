using System;

namespace Bravatec.Xamarin.Forms
{
    public class SSO
    {
        public int Id; // Id (Primary key)
        public string Client_Guid; // Client_Guid
        public string Key; // Key
        /// <summary>
        /// Expiry_Seconds is a plain int that is 0 if never set. Expiry_Date, Utilised_Date and
        /// Session_Guid may each be null.
        /// </summary>
        public int Expiry_Seconds; // Expiry_Seconds
        public DateTime Session_Date; // Session_Date
        public DateTime? Utilised_Date; // Utilised_Date
        public DateTime? Expiry_Date; // Expiry_Date
        public Guid? Session_Guid; // Session_Guid
    }
}
