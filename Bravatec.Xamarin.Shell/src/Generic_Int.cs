/*
 * Holds one long value tied to a parent record and a configuration table and key pair, with
 * creation and amendment ids and dates; it has no behaviour.
 */
namespace Bravatec.Xamarin.Shell
{
    using System;

    /// <summary>
    /// Generic integer database entity
    /// </summary>
    class Generic_Int
    {
        public long Id { get; set; }
        public long Parent_Id { get; set; }
        public int Generic_Configuration_Table_Id { get; set; }
        public int Generic_Configuration_Key_Id { get; set; }
        public long Value { get; set; }
        public long Create_Id { get; set; }
        public DateTime Create_Date { get; set; }
        public long Amend_Id { get; set; }
        public DateTime Amend_Date { get; set; }
    }
}
