namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// Regular expressions shared across the app
	/// </summary>
	public static class RegexDefaults
	{
		/// <summary>
		/// Matches an HTML/XAML tag, e.g. &lt;p&gt; or &lt;br /&gt;
		/// </summary>
		public const string HTMLTags = "<[^>]*>";
	}
}
