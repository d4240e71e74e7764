namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Price, PassPercent and the totals are nullable, and null differs from 0.
    /// </summary>
    public class Products
    {
        public int ProductId; // ProductId (Primary key)
        public int LicenseTypeId; // LicenseTypeId
        public int? Active; // Active
        public int? MultiId; // MultiId
        /// <summary>
        /// TotalPages and TotalQuestions may be null or 0, so check both before dividing by them.
        /// </summary>
        public int? TotalPages; // TotalPages
        public int? TotalQuestions; // TotalQuestions
        public string Description; // Description
        public decimal? Price; // Price
        public string TestUrl; // TestUrl
        public string LiveUrl; // LiveUrl
        public int? QuestionBankTool; // QuestionBankTool
        public int? PassPercent; // PassPercent
        public string Mode; // Mode
        public int? CertProcessing; // CertProcessing
        public string Category; // Category
        public string SalesDescription; // SalesDescription
    }
}
