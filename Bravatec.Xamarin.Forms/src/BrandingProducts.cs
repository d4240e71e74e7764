namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Link row. DisplayOrder is nullable, so any ordering must also place rows that have no value.
    /// </summary>
    public class BrandingProducts
    {
        public int BrandingProductsId; // BrandingProductsId (Primary key)
        public int BrandingId; // BrandingId
        public int ProductId; // ProductId
        public int? DisplayOrder; // DisplayOrder
    }
}
