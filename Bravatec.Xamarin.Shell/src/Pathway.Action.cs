/*
 * Looks up a string id among the data manager's used products and picks a launch path. Enabled
 * HTML5 courses and courses with a SCORM launch URL both go through the connection check, which
 * differs only in its last flag. Any other match is logged and reported to the user.
 */
namespace Bravatec.Xamarin.Shell
{	
	#region Using Directives

	using System.Linq;

	using Bravatec.Xamarin.Forms;
	using Bravatec.Xamarin.Forms.Menu;

	using global::Xamarin.Forms;
	using Easing = global::Xamarin.Forms.Easing;
	using ViewExtensions = global::Xamarin.Forms.ViewExtensions;

	#endregion

	public partial class PathwayAction : MenuContainerPage
	{
		#region Course Launch

		private void OpenProducts(string s_Data)
		{
			// The id is compared as text against both ProductId and CustomCourseId, and the first
			// match wins.
			ProductsUsed productUsed = this.DataManager.l_ProductsUsed.FirstOrDefault(f => f.ProductId.ToString() == s_Data || f.CustomCourseId.ToString() == s_Data); // Check to see if the element is a Course.

			if (productUsed != null) // If the object is a course, launch it.
			{
				// HTML5Live must equal 1 and Enabled must be true. A course failing either test
				// still launches if it has a SCORM URL.
				if (productUsed.HTML5Live == 1 && productUsed.Enabled)
				{
					this.CheckConnectionBeforeLaunch(productUsed.ProductId, productUsed.CustomCourseId, productUsed.Title,false);
				}
				else if (!string.IsNullOrWhiteSpace(productUsed.ScormLaunchUrl))
				{
					this.CheckConnectionBeforeLaunch(productUsed.ProductId, productUsed.CustomCourseId, productUsed.Title, true);
				}
				else
				{
					this.DataManager.RecordActivity((int)ActivityType.Library, "Courses - Attempted Launch ProductId:" + productUsed.ProductId);

					// No launch follows on this branch, so the navigation flag is cleared here.
					this._isNavigating = false;
					// A blank or whitespace DisabledTitle or DisabledReason is replaced by the
					// default text.
					base.DisplayAlert(string.IsNullOrWhiteSpace(productUsed.DisabledTitle) ? "This course is not available on this platform." : productUsed.DisabledTitle, string.IsNullOrWhiteSpace(productUsed.DisabledReason) ? "You need to take this course on a Silverlight enabled computer." : productUsed.DisabledReason, "OK");
				}
			}
		}
		#endregion
	}
}
