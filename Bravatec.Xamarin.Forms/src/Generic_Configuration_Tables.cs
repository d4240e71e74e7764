namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Same shape as Generic_Configuration_Keys. Nothing here keeps the descriptions unique.
    /// </summary>
    public class Generic_Configuration_Tables
    {
        public int Id; // Id (Primary key)
        public string Description; // Description
    }
}
