namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Id-to-description lookup. Nothing here keeps the descriptions unique.
    /// </summary>
    public class Generic_Configuration_Keys
    {
        public int Id; // Id (Primary key)
        public string Description; // Description
    }
}
