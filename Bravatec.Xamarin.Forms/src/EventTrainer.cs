namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Field casing varies (eMail, MultiUserid). Code that matches fields by name must use these
    /// spellings exactly.
    /// </summary>
    public class EventTrainer
    {
        public int EventTrainerId; // EventTrainerId (Primary key)
        public int MultiId; // MultiId
        public string Name; // Name
        public string Address1; // Address1
        public string Address2; // Address2
        public string Address3; // Address3
        public string Town; // Town
        public string County; // County
        public string Postcode; // Postcode
        public string Mobile; // Mobile
        public string eMail; // eMail
        public int? Active; // Active
        public int? MultiUserid; // MultiUserid
    }
}
