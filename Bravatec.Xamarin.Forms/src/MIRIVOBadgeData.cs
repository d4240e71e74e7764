/*
 * Extends Generic_Configuration with badge criteria, an earned flag, a name, a description and an
 * icon URI.
 */
using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
    public class MIRIVOBadgeData : Generic_Configuration
    {
        public string Criteria { get; set; }
        public bool EarntBadge { get; set; }

        public string BadgeName { get; set; }
        public string BadgeDesc { get; set; }

        public System.Uri IconURL { get; set; }

        /// <summary>
        /// Starting as an empty list lets callers add or iterate child badges without a null check,
        /// forming a tree of badges.
        /// </summary>
        public List<MIRIVOBadgeData> ChildBadges { get; set; } = new List<MIRIVOBadgeData>();
    }
}
