using System;

namespace Bravatec.Xamarin.Forms
{
    /// <summary>
    /// Live_Start_Date and Live_End_Date may be null. Paged is a plain int while Active is
    /// nullable, so their null checks differ.
    /// </summary>
    public class News
    {
        public int NewsId; // NewsId (Primary key)
        public int MultiId; // MultiId
        public string NewsTitle; // NewsTitle
        public string NewsType; // NewsType
        public string NewsContent; // NewsContent
        public int? GlobalNews; // GlobalNews
        public System.DateTime CreateDate; // CreateDate
        public int CreateId; // CreateId
        public int? Active; // Active
        public int Paged; // Paged
        public System.DateTime? Live_Start_Date; // Live_Start_Date
        public System.DateTime? Live_End_Date; // Live_End_Date
        public int? AllowComments; // AllowComments
        public string Caption; // Caption
    }
}
