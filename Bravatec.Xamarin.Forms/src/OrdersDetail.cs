using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Model class (used by PCL Storage) representing table on place where speafic data (defined by OrdersDetailModel) should be stored 
    /// </summary>
    public class OrdersDetail
    {
        public int OrdersDetailId;
        public int OrdersId;
        public int ProductsId;
        public string ItemKey;
        public string ItemActivatedIP;
        /// <summary>
        /// Date and licence fields are nullable, so null marks a value that was never set. Only the
        /// three int ids always hold a value.
        /// </summary>
        public DateTime? ItemKeyDate;
        public DateTime? ItemActivated;
        public DateTime? ItemActivatedDate;
        public DateTime? ExpiryDate;
        public DateTime? ProcessedDate;
        public int? LicenseTypeId;
        public int? LicensesRemaining;
        public int? LicensePriceBandId;
        public string ProductNotes;
        public int? CertificateProcessed;
        public int? NoOfLicenses;
        public int? PrintedOnlineById;
        /// <summary>
        /// Price fields are decimal?, so any sums over them need null handling.
        /// </summary>
        public decimal? PriceMinusVAT;
        public decimal? PriceIncludingVAT;
        public decimal? VATAmount;
    }
}
