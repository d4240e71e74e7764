/*
 * Holds one news feed item: title, content, tags, image URLs, creation date and link.
 */
using System;
using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
    public class RSSNewsFeed
    {
        public string Title { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// Tags and ImageUrls are null until set.
        /// </summary>
        public List<string> Tags { get; set; }
        public List<string> ImageUrls { get; set; }
        public DateTime Create_Date { get; set; }
        public string Url { get; set; }
    }
}
