// Left out of the build (see README): the first commit's constructor of AppraisalsContent.cs, whose Get_Generic_Notes callback checks for "RoleModels" itself
#region Using Directives

using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using System;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;

#endregion

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public AppraisalsContent(DataManager dataManager, int Muid, string User, AppraisalAssignView aav) : base(false)
		{
			// Assigned first, because every later step reads Options, MultiUser, SessionId and
			// DataAccess through DataManager.
			DataManager = dataManager;
			
			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
			

			aav_Assign = aav;
			s_AppraisalStatus = aav.AppraisalStatus;
			UserType = User;

			// Only for this one BrandingName value does the page title come from the appraisal;
			// otherwise Title is left unchanged here.
			if (DataManager.Options.BrandingName == "Loungers")
			{
				this.Title = aav.Title;
			}

			// Each flag compares the signed-in user with one role id of the assign, so a user who
			// matches two ids sets both flags.
			b_UserEmployee = DataManager.MultiUser.MultiUserId == aav_Assign.EmployeeMultiUserId ? true : false;
			b_UserManager = DataManager.MultiUser.MultiUserId == aav_Assign.ManagerMultiUserId ? true : false;
			b_UserLineManager = DataManager.MultiUser.MultiUserId == aav_Assign.LineManagerMultiUserId ? true : false;
			// Set from fixed MultiId values; the first flag also needs a fixed AppraisalId.
			b_LORDATIXManagerOnly = dataManager.MultiUser.MultiId == 29517 && aav_Assign.AppraisalId == 384;
			b_LORVITIXUser = dataManager.MultiUser.MultiId == 93227;

			// Seeds l_SectionsToEnableSubmit with four fixed id pairs.
			l_SectionsToEnableSubmit.Add(new System.Collections.Generic.KeyValuePair<int?, int>(458, 2745));
			l_SectionsToEnableSubmit.Add(new System.Collections.Generic.KeyValuePair<int?, int>(468, 2811));
			l_SectionsToEnableSubmit.Add(new System.Collections.Generic.KeyValuePair<int?, int>(1012, 6353));
			l_SectionsToEnableSubmit.Add(new System.Collections.Generic.KeyValuePair<int?, int>(1013, 6357));

			// Config key 213 is fetched only for a user who holds none of the three roles;
			// b_HideWindow and b_GenericConfigAdminUser change only inside the callback, which may
			// run after the constructor returns.
			if (!b_UserEmployee && !b_UserManager && !b_UserLineManager) {
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig", new System.Collections.Generic.List<Param> { new Param("Parent_Id", DataManager.MultiUser.MultiUserId), new Param("Table_Id", 2), new Param("Key_Id", 213) }, delegate (IAsyncResult result) {
					try {
						System.Collections.Generic.List<GenericConfig> l_GenericConfig = DataManager.DataAccess.GetList<GenericConfig>(result, true, this);
						if (l_GenericConfig != null && l_GenericConfig.Count > 0) {
							b_HideWindow = false;
							// First throws when no row has Key_Id 213; the catch then passes that
							// error to GenericFaultHandling.
							GenericConfig gc = l_GenericConfig.First(v => v.Key_Id == 213);
							// True only for a Flag of exactly "Yes", which is case-sensitive, so
							// "yes" gives false.
							b_GenericConfigAdminUser = string.IsNullOrEmpty(gc.Flag) == false && gc.Flag == "Yes" ? true : false;
						}
					} catch (Exception z) {
						DataManager.GenericFaultHandling(z);
					}
				});
            }
            else
            {
				//if no manager is assigned, put the logged on manager into that field
				if (aav_Assign.ManagerAnswerMuid == 0)
				{
					aav_Assign.ManagerAnswerMuid = aav_Assign.ManagerMultiUserId;
				}
			}

			// Cast to ImageSource, and set only when the options supply a background image.
			if (DataManager.Options.BackgroundImage != null)
			{
				BackgroundImageSource = (ImageSource)DataManager.Options.BackgroundImage;
			}

			NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);


			// Only a value of 1 counts as ended; null or 0 leaves editing open.
			if (aav_Assign.AppraisalEnded.HasValue && aav_Assign.AppraisalEnded.Value == 1)
			{
				b_AppraisalEndDatePassed = true;
			}
			else
			{
				b_AppraisalEndDatePassed = false;
			}


            if (User == "Employee")
            {
                // The match is case-sensitive: a status of "Awaiting Employee" or "Awaiting Both"
                // lets the employee edit, provided the appraisal has not ended.
                if (aav.AppraisalStatus.Contains("Employee") || aav.AppraisalStatus == "Awaiting Both")
                {
                    if (!b_AppraisalEndDatePassed)
                    {
                        b_EmployeeEdit = true;
                    }
                }
            }

            if (User == "Manager")
            {
                // Excluding "Line" keeps a status such as "Awaiting Line Manager" from granting
                // manager edit, while "Awaiting Both" still grants it.
                if ((aav.AppraisalStatus.Contains("Manager") && !aav.AppraisalStatus.Contains("Line")) || aav.AppraisalStatus == "Awaiting Both")
                {
                    if (!b_AppraisalEndDatePassed)
                    {
                        b_ManagerEdit = true;
                    }
                }
            }


            //Add in an extra edit mode for line managers - Line managers can edit only if the employee and manager have signed off. 
            //It should block them from editing if the employee ref's back to the manager to edit.
            if (User == "LineManager")
			{
				// Lower-casing and removing spaces turns "Awaiting Line Manager" into
				// "awaitinglinemanager", which matches.
				if (aav.AppraisalStatus.ToLower().Replace(" ", "").Contains("linemanager"))
				{
					if (!b_AppraisalEndDatePassed)
					{
						b_LineManagerEdit = true;
					}
				}
			}

			BackgroundColor = DataManager.Options.PageBackground;
			Padding = 0;

			// The grid is set as Content: a star row takes the remaining height above an auto row
			// sized to its content.
			Grid g_Main = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
			g_Main.Padding = 0;
			g_Main.BackgroundColor = c_AlternatingRowColour;
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			Content = g_Main;
			// Loads the notes of table 143 for this appraisal. Any note text containing
			// "RoleModels" sets SpamSections, and any error is swallowed, which leaves
			// SpamSections as it was.
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Notes", new System.Collections.Generic.List<Param> { new Param("Id", null), new Param("Generic_Configuration_Table_Id", 143), new Param("Parent_Id", aav_Assign.AppraisalId) }, delegate (IAsyncResult resx) {
				try {
					var notes = DataManager.DataAccess.GetList<GenericNote>(resx, true, this);
					var note = notes.FirstOrDefault(x => x.Note.Contains("RoleModels"));
					if (note != null) {
						SpamSections = true;
					}                   
				} catch { }
			});
		}
	}
}
