using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Pop up for questions in appraisals
	/// </summary>
	public class AppraisalQuestion : Grid
	{
		// Declare Private Objects
		DataManager DataManager;

		// Declare internal Objects
		AppraisalQuestion aq_QuestionData;
		/// <summary>
		/// Holds the question passed to the constructor; the setter lets it be replaced afterwards.
		/// </summary>
		internal AppraisalQuestion QuestionData
		{
			get { return aq_QuestionData; }
			set { aq_QuestionData = value; }
		}


		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="dataManager">The DataManager instance from the App class.</param>
		/// <param name="QuestionData">The data for this question.</param>
		public AppraisalQuestion(DataManager dataManager, AppraisalQuestion QuestionData)
		{
			// Assign Local Objects
			this.DataManager = dataManager;
			this.aq_QuestionData = QuestionData;
		}
	}
}
