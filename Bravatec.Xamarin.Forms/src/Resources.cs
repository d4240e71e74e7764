using System;

namespace Bravatec.Xamarin.Forms
{
    public class Resources
    {
        /// <summary>
        /// ResourceId is decimal, while ThumbnailResourceId is int?, so comparing them needs a
        /// conversion.
        /// </summary>
        public decimal ResourceId; // ResourceId (Primary key)
        public int MultiId; // MultiId
        public string ResourceType; // ResourceType
        public string FileName; // FileName
        public int? DefaultMedia; // DefaultMedia
        public string Description; // Description
        public int? ThumbnailResourceId; // ThumbnailResourceId
        /// <summary>
        /// Active is a nullable int, not a bool.
        /// </summary>
        public int? Active; // Active
        public int? ResourceCategoryId; // ResourceCategoryId
        public int? DisplayOrder; // DisplayOrder
        public int? CreateId; // CreateId
        public int? AmendId; // AmendId
        /// <summary>
        /// All dates are nullable and may be absent.
        /// </summary>
        public System.DateTime? CreateDate; // CreateDate
        public System.DateTime? AmendDate; // AmendDate
        public System.DateTime? LastReviewed; // LastReviewed
        public string Category; // Category
        public int? ReviewMonths; // ReviewMonths
        public int? ReviewerId; // ReviewerId
        public string Owner; // Owner
        public int? OwnerId; // OwnerId
        public System.DateTime? Live_Start_Date; // Live_Start_Date
        public System.DateTime? Live_End_Date; // Live_End_Date
        public int? BrandingId; // BrandingId
        public string Version; // Version
        public string ThumbnailUrl; // ThumbnailUrl
        public string Hosting_Type; // Hosting_Type ("Azure Storage" when the file is kept there)
        public string Local_Url; // Local_Url

        /// <summary>
        /// From here on the members are properties, while those above are public fields. Code that
        /// reflects over only one kind sees part of the row.
        /// </summary>
        public long Term_Match { get; set; } // Term_Match
        public long Last1Day { get; set; } // Last1Day
        public long Last7Days { get; set; } // Last7Days
        public long Last30Days { get; set; } // Last30Days
        public long Last365Days { get; set; } // Last365Days
        public long AllTime { get; set; } // AllTime
        public long Total_Records { get; set; } // Total_Records
    }
}
