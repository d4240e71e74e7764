using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Value is stored as text, so typed settings must be parsed, and that parse can fail.
    /// </summary>
    public class Generic_Configuration
    {
        /// <summary>
        /// These non-nullable dates read DateTime.MinValue when never assigned.
        /// </summary>
        public DateTime Create_Date; // Create_Date
        public DateTime Amend_Date; // Amend_Date
        public int Id; // Id (Primary key)
        public int Parent_Id; // Parent_Id
        public int Generic_Configuration_Table_Id; // Generic_Configuration_Table_Id
        public int Generic_Configuration_Key_Id; // Generic_Configuration_Key_Id
        public int Create_Id; // Create_Id
        public int Amend_Id; // Amend_Id
        public int ReferenceId; // ReferenceId
        public string Value; // Value
        public string Description; // Description
    }
}
