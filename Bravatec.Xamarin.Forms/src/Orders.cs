using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Model class (used by PCL Storage) representing table on place where speafic data (defined by OrdersModel) should be stored 
    /// </summary>
    public class Orders
    {
        /// <summary>
        /// Nullable ids mean an order may have no single user, multi user, payment or creator;
        /// check HasValue before use.
        /// </summary>
        public int? SingleUserId;
        public int? MultiUserId;
        public int? PaymentId;
        public int? CreateId;
        public int? Renewal;
        /// <summary>
        /// OrderDate and CreateDate are not nullable, so an unset value reads as DateTime.MinValue.
        /// </summary>
        public DateTime OrderDate;
        public DateTime CreateDate;
        public int SourceId;
        public int OrdersId;
        public decimal TotalOrderValue;
        public decimal TotalOrderValueVAT;

        public DateTime? PaymentDate;
        public string PromotionalCode;
        public string OrderIPAddress;
        public string OrderEmailAddress;
        public string ResellerGuid;
        public string Comments;
        public string PONumber;
        public bool? OrderKeysGenerated;
        public DateTime? OrderKeysGeneratedDate;
        public bool? EmailGenerated;
        public DateTime? EmailGeneratedDate;
    }
}
