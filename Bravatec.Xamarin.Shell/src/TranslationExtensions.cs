namespace Bravatec.Xamarin.Shell
{
	public static class TranslationExtensions
	{
		/// <summary>
		/// The text in the user's terms, see HelperMethods.GetTranslationText
		/// </summary>
		public static string GetTranslationText(this string Input, DataManager dataManager)
		{
			// Extension form so a string can be translated inline; all behaviour is in
			// HelperMethods.GetTranslationText.
			return HelperMethods.GetTranslationText(Input, dataManager);
		}
	}
}
