namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// A course the user's company uses, with its branding and launch details (GetProductsUsed)
	/// </summary>
	public class ProductsUsed
	{
		public int ProductId { get; set; }
		public int CustomCourseId { get; set; }
		public string Title { get; set; }
		public string Category { get; set; }
		public string Colour { get; set; }
		public string IconUrl { get; set; }
		public string ImageUrl { get; set; }
		public string ScormLaunchUrl { get; set; }
		/// <summary>
		/// HTML5Live is an int, not a bool like Active and Enabled.
		/// </summary>
		public int HTML5Live { get; set; }
		public bool Active { get; set; }
		/// <summary>
		/// Active and Enabled are separate flags, and both default to false.
		/// </summary>
		public bool Enabled { get; set; }
		public string DisabledTitle { get; set; }
		public string DisabledReason { get; set; }
	}
}
