using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Inside this namespace the name Single resolves to this class, not System.Single. Write float
    /// or System.Single when the numeric type is meant.
    /// </summary>
    public class Single
    {
        /// <summary>
        /// These flags are bool?, so null is a third state alongside true and false.
        /// </summary>
        public bool? MPS; // MPS
        public bool? TPS; // TPS
        public bool? EPS; // EPS
        public bool? SMSPS; // SMSPS
        public bool? FPS; // FPS
        public int SingleId; // SingleId (Primary key)
        public int UserId; // UserId
        public string Title; // Title
        public string Firstname; // Firstname
        public string Initials; // Initials
        public string MiddleName; // MiddleName
        public string Surname; // Surname
        public string Address1; // Address1
        public string Address2; // Address2
        public string Address3; // Address3
        public string Town; // Town
        public string County; // County
        public string Postcode; // Postcode
        public string TelephoneDay; // TelephoneDay
        public string TelephoneEvening; // TelephoneEvening
        public string Mobile; // Mobile
        public string Email; // Email
        public int? CreateId; // CreateId
        public int? AmendId; // AmendId
        public int? Active; // Active
        public System.DateTime? CreateDate; // CreateDate
        public System.DateTime? AmendDate; // AmendDate
        public string UserName; // UserName
        public string Password; // Password
        public int? SourceId; // SourceId
        public System.DateTime? LastLogin; // LastLogin
        public string ReminderQuestion; // ReminderQuestion
        public string ReminderAnswer; // ReminderAnswer
        /// <summary>
        /// In nullable arithmetic, FailedLoginCount + 1 yields null when the field is null, so
        /// default it to 0 first.
        /// </summary>
        public int? FailedLoginCount; // FailedLoginCount
        public System.DateTime? LockoutDateTime; // LockoutDateTime
        public string Password_Hash; // Password_Hash
        public string Salt; // Salt
    }
}
