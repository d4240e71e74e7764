namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Each address part is a separate string and any may be null or empty, so join them with care.
    /// </summary>
    public class EventAccommodation
    {
        public int EventAccommodationId; // EventAccommodationId (Primary key)
        public int MultiId; // MultiId
        public string AccommodationName; // AccommodationName
        public string Address1; // Address1
        public string Address2; // Address2
        public string Address3; // Address3
        public string Town; // Town
        public string County; // County
        public string Postcode; // Postcode
    }
}
