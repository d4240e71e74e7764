/*
 * Holds a video call's start and end, creator, cancellation state, and optional external id and
 * URL.
 */
using System;

namespace Bravatec.Xamarin.Forms
{
    public class VideoCall
    {
        public DateTime Start_Date;
        public DateTime End_Date;
        public int Id;
        public int Created_By_Id;
        public bool Cancelled;
        /// <summary>
        /// Null unless the call was cancelled.
        /// </summary>
        public DateTime? Cancelled_Date;
        public int? External_Id;
        public string Title;
        public string External_Url;
        public string Created_By;
    }
}
