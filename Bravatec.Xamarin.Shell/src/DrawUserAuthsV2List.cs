using System.Collections.Generic;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// The sign-off list of the version 2 pages (AuthsV2User). It draws like DrawUserAuthsList; the AuthsV2Main parent is no
	/// AuthorisationsPage, so the list loads the evidence lists itself, as DrawUserAuthsList does when it has no parent page.
	/// </summary>
	public class DrawUserAuthsV2List : DrawUserAuthsList
	{
		/// <summary>
		/// ParentPage is not passed on; the base gets null, so it behaves as it does with no parent
		/// page and loads the evidence lists itself.
		/// </summary>
		public DrawUserAuthsV2List(DataManager data, List<AuthorisationsAssign_View> l_AuthorisationsList, string s_Parent, string s_ParentGroupId, StackLayout sl_Authorisations, Label lbl_NoAuthorisationsMsg, Label lbl_Name, Label lbl_NA, Label lbl_Authorise, AuthsV2Main ParentPage, List<Generic_Dependency> l_depend)
			: base(data, l_AuthorisationsList, s_Parent, s_ParentGroupId, sl_Authorisations, lbl_NoAuthorisationsMsg, lbl_Name, lbl_NA, lbl_Authorise, null, l_depend)
		{
		}
	}
}
