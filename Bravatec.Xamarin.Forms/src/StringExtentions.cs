using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Bravatec.Xamarin.Forms
{
	public static class StringExtentions
	{
		/// <summary>
		/// Matches a backslash, "u" and exactly four hex digits. Shorter runs are left as they are.
		/// </summary>
		static readonly Regex UnicodeEscape = new Regex(@"\\u(?<Value>[a-fA-F0-9]{4})");

		/// <summary>
		/// Turns literal \uXXXX escapes (as the webservice leaves them in text) into their characters
		/// </summary>
		public static string ConvertUnicode(this string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			return UnicodeEscape.Replace(value, m => ((char)int.Parse(m.Groups["Value"].Value, NumberStyles.HexNumber)).ToString());
		}

		/// <summary>
		/// Writes every character outside ASCII as a literal \uXXXX escape
		/// </summary>
		public static string EncodeNonAsciiCharacters(this string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}

			var sb = new StringBuilder();
			foreach (char c in value)
			{
				// Each UTF-16 char above 127 becomes four lowercase hex digits. A surrogate pair
				// gives two escapes.
				if (c > 127)
				{
					sb.Append("\\u" + ((int)c).ToString("x4"));
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reverses EncodeNonAsciiCharacters
		/// </summary>
		public static string DecodeEncodedNonAsciiCharacters(this string value)
		{
			return ConvertUnicode(value);
		}

		/// <summary>
		/// The extension of a file name or path, without the dot; defaultExtension when it has none
		/// </summary>
		public static string FileExtention(this string path, string defaultExtension = "")
		{
			string extension = string.IsNullOrEmpty(path) ? "" : Path.GetExtension(path);
			// Path.GetExtension keeps the dot, so "a.PDF" gives "PDF". A path with no extension
			// gives defaultExtension.
			return string.IsNullOrEmpty(extension) ? defaultExtension : extension.TrimStart('.');
		}

		/// <summary>
		/// The file name of a path, without folders and extension
		/// </summary>
		public static string GetFilenameFromPath(this string path)
		{
			return string.IsNullOrEmpty(path) ? path : Path.GetFileNameWithoutExtension(path);
		}

		/// <summary>
		/// The text in the case the TextType asks for
		/// </summary>
		public static string Format(this string value, TextType textType)
		{
			if (value == null)
			{
				return null;
			}

			switch (textType)
			{
				case TextType.UpperCase:
					// ToUpper and ToLower use the current culture, so the result follows the
					// device locale.
					return value.ToUpper();
				case TextType.LowerCase:
					return value.ToLower();
				default:
					return value;
			}
		}

		public static bool IsValidEmail(this string value)
		{
			return !string.IsNullOrWhiteSpace(value) && Regex.IsMatch(value.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		}

		/// <summary>
		/// An email address as typed, made ready to store
		/// </summary>
		public static string AsEmail(this string value)
		{
			return value?.Trim();
		}
	}
}
