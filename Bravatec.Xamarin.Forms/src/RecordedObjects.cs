using System;

namespace Bravatec.Xamarin.Forms
{
    public class RecordedObjects
    {
        public int RecordedObjectsId; // RecordedObjectsId (Primary key)
        public int ProductId; // ProductId
        public int TransactionId; // TransactionId
        /// <summary>
        /// SingleId and MultiUserId are both nullable, so a row may carry either, both or neither.
        /// </summary>
        public int? SingleId; // SingleId
        public int? MultiUserId; // MultiUserId
        public string Reference; // Reference
        /// <summary>
        /// Value is text, so any typed use needs parsing.
        /// </summary>
        public string Value; // Value
        public System.DateTime ActionDate; // ActionDate
    }
}
