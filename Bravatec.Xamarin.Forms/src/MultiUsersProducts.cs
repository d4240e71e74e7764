using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// OrdersId and the processing columns are nullable, so a row may exist with none of them set.
    /// </summary>
    public class MultiUsersProducts
    {
        public int MultiUserProductsId; // MultiUserProductsId (Primary key)
        public int MultiUserId; // MultiUserId
        public int ProductId; // ProductId
        public int? OrdersId; // OrdersId
        public int? CertificateProcessed; // CertificateProcessed
        public int? PrintedOnlineById; // PrintedOnlineById
        public System.DateTime? ProcessedDate; // ProcessedDate
        public string IdText; // IdText
    }
}
