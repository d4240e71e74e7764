// Stand-in for the ExifLib package (not served on this machine's NuGet).
// Reads the orientation tag (0x0112) of the EXIF block of JPEG data; nothing else is read by the app.
using System;
using System.IO;

namespace ExifLib
{
    // Values as the EXIF standard numbers them.
    public enum ExifOrientation
    {
        Undefined = 0,
        TopLeft = 1,
        TopRight = 2,
        BottomRight = 3,
        BottomLeft = 4,
        LeftTop = 5,
        RightTop = 6,
        RightBottom = 7,
        LeftBottom = 8
    }

    public class JpegInfo
    {
        public ExifOrientation Orientation { get; set; }
    }

    public static class ExifReader
    {
        public static JpegInfo ReadJpeg(Stream stream)
        {
            var data = new MemoryStream();
            stream.CopyTo(data);
            var bytes = data.ToArray();
            if (bytes.Length < 4 || bytes[0] != 0xFF || bytes[1] != 0xD8)
                throw new InvalidDataException("Not a JPEG: no start-of-image marker");
            return new JpegInfo { Orientation = ReadOrientation(bytes) };
        }

        static ExifOrientation ReadOrientation(byte[] b)
        {
            int pos = 2;
            while (pos + 4 <= b.Length && b[pos] == 0xFF)
            {
                int marker = b[pos + 1];
                if (marker == 0xD9 || marker == 0xDA)   // end of image, start of scan: no more headers
                    break;
                int length = (b[pos + 2] << 8) | b[pos + 3];
                int segment = pos + 4;
                if (marker == 0xE1 && length >= 8 && segment + 6 <= b.Length
                    && b[segment] == 'E' && b[segment + 1] == 'x' && b[segment + 2] == 'i' && b[segment + 3] == 'f')
                    return ReadTiffOrientation(b, segment + 6, Math.Min(b.Length, pos + 2 + length));
                pos += 2 + length;
            }
            return ExifOrientation.Undefined;
        }

        // TIFF header: byte order, 42, offset of IFD0; IFD0: count, then 12-byte entries (tag, type, count, value).
        static ExifOrientation ReadTiffOrientation(byte[] b, int tiff, int end)
        {
            if (tiff + 8 > end)
                return ExifOrientation.Undefined;
            bool little = b[tiff] == 'I' && b[tiff + 1] == 'I';
            int U16(int at) => little ? b[at] | (b[at + 1] << 8) : (b[at] << 8) | b[at + 1];
            int U32(int at) => little
                ? b[at] | (b[at + 1] << 8) | (b[at + 2] << 16) | (b[at + 3] << 24)
                : (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
            if (U16(tiff + 2) != 42)
                return ExifOrientation.Undefined;
            int ifd = tiff + U32(tiff + 4);
            if (ifd < tiff || ifd + 2 > end)
                return ExifOrientation.Undefined;
            int count = U16(ifd);
            for (int i = 0; i < count; i++)
            {
                int entry = ifd + 2 + i * 12;
                if (entry + 12 > end)
                    break;
                if (U16(entry) == 0x0112)
                    return (ExifOrientation)U16(entry + 8);
            }
            return ExifOrientation.Undefined;
        }
    }
}
