namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Format only changes case for UpperCase and LowerCase. Normal and Italic return the text
    /// unchanged.
    /// </summary>
    public enum TextType
    {
        /// <summary>
        /// Uses the default text type
        /// </summary>
        Normal,

        /// <summary>
        /// Uses uppercased text
        /// </summary>
        UpperCase,

        /// <summary>
        /// Uses lowercased text
        /// </summary>
        LowerCase,

        /// <summary>
        /// Uses italic text, keeping its case
        /// </summary>
        Italic
    }
}
