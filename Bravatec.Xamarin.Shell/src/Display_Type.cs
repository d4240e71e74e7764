namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Survey Display_Type values of the quizzes (QuizHome filters 21 = team, 22 = individual)
	/// </summary>
	public enum Display_Type
	{
		/// <summary>
		/// The explicit numbers are what the quiz filters compare against, so renumbering changes
		/// which quizzes match.
		/// </summary>
		Team_Quiz = 21,
		Individual_Quiz = 22
	}
}
