/*
 * Carries only the id of an appraisal assignment, nothing else.
 */
namespace Bravatec.Xamarin.Forms
{
	public class AppraisalAssign
	{
		public int AppraisalAssignId { get; set; }
	}
}
