namespace Bravatec.Xamarin.Shell.Menu
{
	/// <summary>
	/// Each value matches the generic configuration key MainMenuV2 passes for that tile, so change
	/// both together.
	/// </summary>
	public static class Enums
	{
		/// <summary>
		/// Menu tiles, by the generic configuration key that switches each one on
		/// </summary>
		public enum MenuItems
		{
			Social = 179,
			Events = 215,
			Rota = 230,
			Survey = 278,
			Appraisals = 415,
			Courses = 427,
			Messages = 428,
			Stats = 429,
			Bookshelf = 431,
			News = 432,
			Videos = 434,
			Authorisations = 436,
			Certs = 437,
			Profile = 438,
			CareerPathway = 445,
			Trainer = 769,
			CpdDetails = 809,
			Quiz = 1025,
			CoffeeChat = 1195
		}
	}
}
