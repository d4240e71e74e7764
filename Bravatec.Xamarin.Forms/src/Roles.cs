namespace Bravatec.Xamarin.Forms
{
    public class Roles
    {
        public int RoleId; // RoleId (Primary key)
        public int MultiId; // MultiId
        public string Description; // Description
        /// <summary>
        /// Colour is a free string, and nothing here checks its format.
        /// </summary>
        public string Colour; // Colour
    }
}
