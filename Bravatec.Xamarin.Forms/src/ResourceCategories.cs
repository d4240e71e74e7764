namespace Bravatec.Xamarin.Forms
{
    public class ResourceCategories
    {
        public int ResourceCategoryId; // ResourceCategoryId (Primary key)
        public int MultiId; // MultiId
        public string Description; // Description
        /// <summary>
        /// ParentCategoryId is a plain int, so a category with no parent reads as 0, not null.
        /// </summary>
        public int ParentCategoryId; // ParentCategoryId
        public int Active; // Active
        public int? BrandingId; // BrandingId
        public string Disclaimer; // Disclaimer
    }
}
