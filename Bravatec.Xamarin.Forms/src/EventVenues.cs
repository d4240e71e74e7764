namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Region, Postcode and ExternalReference are free strings and may be null. Nothing here checks
    /// their format.
    /// </summary>
    public class EventVenues
    {
        public int EventVenuesId; // EventVenuesId (Primary key)
        public int MultiId; // MultiId
        public string VenueName; // VenueName
        public string Address1; // Address1
        public string Address2; // Address2
        public string Address3; // Address3
        public string Town; // Town
        public string County; // County
        public string Postcode; // Postcode
        public string ExternalReference; // ExternalReference
        public string Region; // Region
    }
}
