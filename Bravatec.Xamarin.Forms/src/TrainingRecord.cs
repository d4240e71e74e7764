using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Assigning these public fields runs no code, so the assignment itself produces no change
    /// notice.
    /// </summary>
    public class TrainingRecord : NotifyChangedProperty
    {
        /// <summary>
        /// The ids are decimal here while the other types use int, so storing one into an int needs
        /// an explicit cast.
        /// </summary>
        public decimal TrainingRecordId; // TrainingRecordId (Primary key)
        public decimal MultiUserId; // MultiUserId
        public string Description; // Description
        public string Outcome; // Outcome
        public string Supplier; // Supplier
        public string Department; // Department
        public System.DateTime StartDate; // StartDate
        /// <summary>
        /// StartDate and EndDate are non-nullable. Nothing here checks that EndDate follows
        /// StartDate.
        /// </summary>
        public System.DateTime EndDate; // EndDate
        public System.DateTime? CreateDate; // CreateDate
        public System.DateTime? AmendDate; // AmendDate
        public string Location; // Location
        public string Comments; // Comments
        public int? Active; // Active
        public int? CreateId; // CreateId
        public string ExternalReference; // ExternalReference
        public int? ProductId; // ProductId
        public int? AmendId; // AmendId
    }
}
