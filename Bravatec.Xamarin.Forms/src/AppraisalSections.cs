/*
 * Plain data row for one section of an appraisal; the integer SectionOrder gives its place among
 * sections.
 */
namespace Bravatec.Xamarin.Forms
{
	public class AppraisalSections
	{
		public int AppraisalSectionId { get; set; }
		public int AppraisalId { get; set; }
		public string Name { get; set; }
		public string Title { get; set; }
		public string Introduction { get; set; }
		public int SectionOrder { get; set; }
	}
}
