/*
 * Plain data holder for one activity entry, with its text, date, type, initials, optional evidence
 * id and two display colours, and no logic.
 */
using System;
using Xamarin.Forms;


namespace Bravatec.Xamarin.Shell
{
    public class AuthActivity
    {
        public string EntryHeading;

        public DateTime EntryDate;

        public EntryType Type;

        public string EntryContent;

        public string EntryInitials;

        /// <summary>
        /// Nullable, so any reader of this field must handle a missing value.
        /// </summary>
        public int? EvidenceId;

        public Color BGColour;

        public Color HeaderColour;
    }
}
