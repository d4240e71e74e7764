namespace Bravatec.Xamarin.Forms.ServiceReferenceLMS
{
	public static class UrlExtensions
	{
		/// <summary>
		/// The URL to load for a stored resource, see HelperMethods.GetUrl
		/// </summary>
		public static string GetUrl(this string Url)
		{
			// This only forwards to HelperMethods.GetUrl. As an extension method it can be called
			// on a null string.
			return HelperMethods.GetUrl(Url);
		}
	}
}
