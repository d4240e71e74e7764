/*
 * Classifies a URL or file path into a FileType by its extension, ignoring letter case and any
 * query string. Anything without a known extension that begins with "http" counts as a web link,
 * and everything else is Other.
 */
using System;

namespace Bravatec.Xamarin.Shell
{
    public static class FileTypeExtentions
    {
        public static FileType GetFileType(this string Url)
        {
            var lowerUrl = Url.ToLower();
            if (lowerUrl.Contains("?"))
            {
                // Drops the query string, so "doc.PDF?token=1" is tested as "doc.pdf" and yields
                // Pdf.
                lowerUrl = lowerUrl.Substring(0, lowerUrl.IndexOf("?"));
            }
            if (lowerUrl.EndsWith(".png") || lowerUrl.EndsWith(".jpg") || lowerUrl.EndsWith(".jpeg") || lowerUrl.EndsWith(".gif"))
            {
                return FileType.Image;
            }
            else if (lowerUrl.EndsWith(".mp4") || lowerUrl.EndsWith(".avi") || lowerUrl.EndsWith(".mov"))
            {
                return FileType.Video;
            }
            else if (lowerUrl.EndsWith(".pdf"))
            {
                return FileType.Pdf;
            }
            else if (lowerUrl.EndsWith(".doc") || lowerUrl.EndsWith(".docx"))
            {
                return FileType.Docs;
            }
            else if (lowerUrl.EndsWith(".xls") || lowerUrl.EndsWith(".xlsx"))
            {
                return FileType.Excel;
            }
            else if (lowerUrl.StartsWith("http"))
            {
                return FileType.Url;
            }
            return FileType.Other;
        }
    }
}
