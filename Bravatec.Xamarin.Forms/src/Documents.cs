using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Active is an int, not a bool. DefaultDocument and UploadDate may be null, so check them
    /// before use.
    /// </summary>
    public class Documents
    {
        public int DocumentId; // DocumentId (Primary key)
        public int MultiUserId; // MultiUserId
        public int ItemId; // ItemId
        public int Active; // Active
        public System.DateTime? UploadDate; // UploadDate
        public int? DefaultDocument; // DefaultDocument
        public int? CreateId; // CreateId
        public string DocumentType; // DocumentType
        public string FileName; // FileName

        public string AzureUrl;
    }
}
