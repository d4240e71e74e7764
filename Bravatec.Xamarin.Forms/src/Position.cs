namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Id-to-description lookup. Description may be null.
    /// </summary>
    public class Position
    {
        public int PositionId; // PositionId (Primary key)
        public string Description; // Description
    }
}
