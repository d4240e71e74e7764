using System;

namespace Bravatec.Xamarin.Forms
{
    public class ResourcesViewed
    {
        public int ResourcesViewedId; // ResourcesViewedId (Primary key)
        public int ResourceId; // ResourceId
        public int MultiUserId; // MultiUserId
        /// <summary>
        /// SingleId may be null, while ViewedDate always holds a value.
        /// </summary>
        public int? SingleId; // SingleId
        public System.DateTime ViewedDate; // ViewedDate
    }
}
