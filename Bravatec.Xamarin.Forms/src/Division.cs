namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// These are public fields, not properties, so Xamarin.Forms bindings cannot read them
    /// directly.
    /// </summary>
    public class Division
    {
        public int DivisionId; // DivisionId (Primary key)
        public int MultiId; // MultiId
        public string Description; // Description
    }
}
