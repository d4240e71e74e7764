/*
 * Builds an appraisal page and, from the signed-in user's ids and the appraisal status, decides
 * whether the employee, manager or line manager may edit. It then fetches introduction notes
 * asynchronously to fill the main grid. Submitting either sets a status directly, or fetches
 * ascendants, lets the user pick a manager, re-sends the assignment through Create_AppraisalAssign
 * and then derives a status from the Submit and Complete button captions; both routes end in
 * UpdateAppraisalStatusCompleted. Saving sorts the pending answers and objectives and hands off to
 * SaveNextAnswer, which a repeating timer also triggers. aav_Assign is shared state, changed
 * locally before each server call.
 */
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
		#region Fields

		/// <summary>
		/// Set in the constructor, true only when the signed-in user's MultiId equals one fixed
		/// value.
		/// </summary>
		public bool b_LORVITIXUser;

		/// <summary>
		/// Supplies the session, options, signed-in user and data access used by every server call
		/// on this page, so it is assigned first in the constructor.
		/// </summary>
		private DataManager DataManager;
		private StackLayout sl_AppraisalSections;
		private StackLayout sl_AppraisalQuestions;
		private ActivityIndicator ai_Loading;
		private Color c_AlternatingRowColour;  
		private Button btn_Submit, btn_Save, btn_Complete;
		private System.Collections.Generic.List<AppraisalSections> l_AppraisalSections;          
		private System.Collections.Generic.List<AppraisalQuestions> l_AppraisalQuestions;
		private System.Collections.Generic.List<AppraisalAnswers> l_AllAnswers;
		private System.Collections.Generic.List<AppraisalAnswers> l_AppraisalAnswers;
		/// <summary>
		/// Starts as an empty list rather than null, so the save handler can sort it without a null
		/// check.
		/// </summary>
		private System.Collections.Generic.List<AppraisalAnswers> l_UpdatedAppraisalAnswers = new System.Collections.Generic.List<AppraisalAnswers>();
		private System.Collections.Generic.List<AppraisalAnswers> l_PreviousEmployeeAnswers;
		private System.Collections.Generic.List<AppraisalAnswers> l_PreviousManagerAnswers;
		private AppraisalAnswers aa_LinkedEmployeeAnswer, aa_LinkedManagerAnswer;
		internal System.Collections.Generic.List<AppraisalObjectives> l_AppraisalObjectives;
		private System.Collections.Generic.List<AppraisalObjectives> l_UpdatedAppraisalObjectives = new System.Collections.Generic.List<AppraisalObjectives>();
		internal AppraisalAssignView aav_Assign;
		private AppraisalObjectives ao_ObjectiveData;
		private Grid gr_Intro = new Grid();
		private ScrollView sv_AppraialsScroller, sv_AppQuestionsScroller;

		/// <summary>
		/// The three b_User flags come from id comparisons in the constructor, and the edit flags
		/// come from the role caption plus the status text and end date.
		/// </summary>
		private bool b_EmployeeEdit, b_ManagerEdit, b_Mandatory, b_ReadOnly, b_UserEmployee, b_UserManager, b_LineManagerEdit, b_UserLineManager, b_AppraisalEndDatePassed, b_UserManagerOnly;
		/// <summary>
		/// s_AppraisalStatus is copied once from the assignment in the constructor and is not
		/// refreshed when aav_Assign.AppraisalStatus changes later.
		/// </summary>
		private string s_AppraisalStatus, s_EmployeeAnswer, s_ManagerAnswer, s_EmployeeLabel = "Employee: ", s_ManagerLabel = "Manager: ", s_LineManagerLabel = "Line Manager: ", s_ManagerOverallStarsRating;
		private string UserType;
		private StackLayout sl, sp_EmpStars, sp_ManStars, stl_ObjectivePanel, stl_ObjectiveCommentsPanel, sp_EmpNumbers, sp_ManNumbers, sp_EmpNumberContainer, sp_ManNumberContainer, sp_EmpStarsAvg, sp_ManStarsAvg,
			sp_EmpNumberAvgContainer, sp_ManNumberAvgContainer, sp_EmpNumbersAvg, sp_ManNumbersAvg;
		private Label lbl_EmpStarDesc, lbl_ManStarDesc, lbl_EmpNumberDesc, lbl_ManNumberDesc, lbl_EmpNumberRating, lbl_ManNumberRating;
		private AppraisalQuestions aq_Current;
		private Grid g_Intro, g_ObjectiveContainer, g_ActionsPast, g_ActionsFuture, g_Measures, g_Support, g_CompletionDate, g_CompletionType, g_TargetCompletionDate, g_ActualCompletionDate, g_Complete, g_EmpObjComments, g_ManObjComments, g_EmployeeNumberRating, g_ManagerNumberRating, g_EmployeeNumberRatingAvg, g_ManagerNumberRatingAvg;
		private Label lbl_IntroTitle, lbl_ActionsPast, lbl_ActionsFuture, lbl_Measures, lbl_Support, lbl_CompletionDate, lbl_Target, lbl_ActualCompletionDate, lbl_Complete;
		private EditorAutoHeight ed_ActionsPast, ed_ActionsFuture, ed_Measures, ed_Support, ed_EmpObjComments, ed_ManObjComments;
		private DatePicker dp_CompletionDate, dp_TargetCompletionDate, dp_ActualCompletionDate;
		private Grid g;
		private Switch sw_Complete;
		private double d_ValSlider, d_ManValSlider;
		private bool b_GenericConfigAdminUser, b_LORDATIXManagerOnly, b_CopyOf;
		private Button btn_AutoSave, btn_SenderUploading = new Button();
		private int i_SectionClicked, i_AutoSaveSection;

		#region Pdf upload controls
		private FileUpload _currentFileUpload;                      // handles the upload of the attachments we have selected
		private System.Collections.Generic.List<Ascendant> l_PotentialManagers;
		private bool isUploading;                                   // flag to tell us when we are uploading
		private bool SpamSections;
		private TapGestureRecognizer tap_DescriptionAndroid = new TapGestureRecognizer(),tap_PastDocuments = new TapGestureRecognizer();

		/// <summary>
		/// Resolves the overlay through DependencyService on first access and caches it in
		/// _overlayController, so later reads reuse the same instance.
		/// </summary>
		public ILoadingOverlayControl OverlayController => _overlayController ?? (_overlayController = DependencyService.Get<ILoadingOverlayControl>());
		private ILoadingOverlayControl _overlayController;

		#endregion

		/// <summary>
		/// Starts true, becomes false when the admin config lookup returns rows or on a manual
		/// save, is set back to true by autosave, and is passed to SaveNextAnswer.
		/// </summary>
		private bool b_HideWindow = true;
		private GenericLink gl_SignOffProcess = new GenericLink();
		private System.Collections.Generic.List<Documents> l_AssignDocuments = new System.Collections.Generic.List<Documents>();
		/// <summary>
		/// Holds four fixed key/value pairs added in the constructor; the key is nullable, the
		/// value is not.
		/// </summary>
		private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int?, int>> l_SectionsToEnableSubmit = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<int?, int>>();
		/// <summary>
		/// Captures the main page width once, when the page is built; later size changes do not
		/// update it.
		/// </summary>
		private double screenWidth = Application.Current.MainPage.Width;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public AppraisalsContent(DataManager dataManager, int Muid, string User, AppraisalAssignView aav) : base(false)
		{
			DataManager = dataManager;
			
			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
			

			aav_Assign = aav;
			s_AppraisalStatus = aav.AppraisalStatus;
			UserType = User;

			// Only one branding name gets the assignment title as the page title; for any other
			// branding, no title is set here.
			if (DataManager.Options.BrandingName == "Loungers")
			{
				this.Title = aav.Title;
			}

			// Each role flag compares the signed-in MultiUserId with one id on the assignment, so
			// a user whose id matches several of those ids holds several roles.
			b_UserEmployee = DataManager.MultiUser.MultiUserId == aav_Assign.EmployeeMultiUserId ? true : false;
			b_UserManager = DataManager.MultiUser.MultiUserId == aav_Assign.ManagerMultiUserId ? true : false;
			b_UserLineManager = DataManager.MultiUser.MultiUserId == aav_Assign.LineManagerMultiUserId ? true : false;
			// True only when a specific MultiId is combined with a specific AppraisalId; either
			// one alone is not enough.
			b_LORDATIXManagerOnly = dataManager.MultiUser.MultiId == 29517 && aav_Assign.AppraisalId == 384;
			b_LORVITIXUser = dataManager.MultiUser.MultiId == 93227;

			l_SectionsToEnableSubmit.Add(new System.Collections.Generic.KeyValuePair<int?, int>(458, 2745));
			l_SectionsToEnableSubmit.Add(new System.Collections.Generic.KeyValuePair<int?, int>(468, 2811));
			l_SectionsToEnableSubmit.Add(new System.Collections.Generic.KeyValuePair<int?, int>(1012, 6353));
			l_SectionsToEnableSubmit.Add(new System.Collections.Generic.KeyValuePair<int?, int>(1013, 6357));

			// Users with none of the three roles get a GetGenericConfig lookup instead. Its
			// callback can run after the constructor has returned, so b_HideWindow and
			// b_GenericConfigAdminUser may change after the page is already shown.
			if (!b_UserEmployee && !b_UserManager && !b_UserLineManager) {
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "GetGenericConfig", new System.Collections.Generic.List<Param> { new Param("Parent_Id", DataManager.MultiUser.MultiUserId), new Param("Table_Id", 2), new Param("Key_Id", 213) }, delegate (IAsyncResult result) {
					try {
						System.Collections.Generic.List<GenericConfig> l_GenericConfig = DataManager.DataAccess.GetList<GenericConfig>(result, true, this);
						if (l_GenericConfig != null && l_GenericConfig.Count > 0) {
							b_HideWindow = false;
							// First throws if no row has Key_Id 213; the catch below then passes
							// the exception to GenericFaultHandling.
							GenericConfig gc = l_GenericConfig.First(v => v.Key_Id == 213);
							// Only the exact, case-sensitive text "Yes" marks the user as a config
							// admin; null, empty or any other value gives false.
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
					// UpdateAppraisalStatus later looks for answers by ManagerAnswerMuid, so
					// defaulting it to the assigned manager makes that check look for that
					// manager's answers.
					aav_Assign.ManagerAnswerMuid = aav_Assign.ManagerMultiUserId;
				}
			}

			if (DataManager.Options.BackgroundImage != null)
			{
				BackgroundImageSource = (ImageSource)DataManager.Options.BackgroundImage;
			}

			NavigationPage.SetHasBackButton(this, DataManager.Options.ShowNavbarButtons);
			NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);


			// AppraisalEnded is nullable; only the value 1 counts as ended, while null or any
			// other value leaves editing possible.
			if (aav_Assign.AppraisalEnded.HasValue && aav_Assign.AppraisalEnded.Value == 1)
			{
				b_AppraisalEndDatePassed = true;
			}
			else
			{
				b_AppraisalEndDatePassed = false;
			}


            // For example, "Awaiting Employee" and "Awaiting Both" let the employee edit, and
            // "Awaiting Manager" does not; Contains is case-sensitive.
            if (User == "Employee")
            {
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
                // Excluding "Line" keeps "Awaiting Line Manager" from opening manager editing,
                // while "Awaiting Manager Final Comments" still allows it.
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
				// Lowercasing and removing spaces turns "Awaiting Line Manager" into
				// "awaitinglinemanager", so any capitalisation or spacing of "line manager"
				// matches.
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

			Grid g_Main = new Grid { RowSpacing = 0, ColumnSpacing = 0 };
			g_Main.Padding = 0;
			g_Main.BackgroundColor = c_AlternatingRowColour;
			// The first row takes all remaining height and the second row sizes to its content.
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			g_Main.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			Content = g_Main;
			// The page shows only the empty grid until this notes call returns; its callback
			// builds the introduction into g_Main through GetAppraisalIntroductionEvent.
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Generic_Notes", new System.Collections.Generic.List<Param> { new Param("Id", null), new Param("Generic_Configuration_Table_Id", 143), new Param("Parent_Id", aav_Assign.AppraisalId) }, delegate (IAsyncResult resx) {
				GetAppraisalIntroductionEvent(resx, DataManager, aav, g_Main);
			});
		}

		/// <summary>
		/// DisplayAlert returns true only for OK, so Cancel leaves the status unchanged.
		/// </summary>
		async void ChangeAppraisalStatusCheck()
        {
			if (await DisplayAlert("Submit", "Are you sure you want to submit?", "OK", "Cancel"))
			{
				ChangeAppraisalStatus();
			}

		}

		void ChangeAppraisalStatus()
        {
			// Both buttons are disabled before the request is sent, which blocks further taps
			// while the status call is in flight.
			btn_Complete.IsEnabled = false;
			btn_Submit.IsEnabled = false;

			string AppraisalStatus = "";
			// Only the caption "Return to Employee" sends the appraisal back; any other caption
			// moves it to "Awaiting Manager".
			if(btn_Submit.Text == "Return to Employee")
            {
				AppraisalStatus = "Awaiting Employee";
            }
            else
            {
				AppraisalStatus = "Awaiting Manager";
			}

			// The local assignment is updated before the server answers, so it already shows the
			// new status while the call is pending.
			aav_Assign.AppraisalStatus = AppraisalStatus;

			// Update Appraisal Status to match
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "UpdateAppraisalStatus", new System.Collections.Generic.List<Param> {
																					new Param("AmendId", DataManager.MultiUser.MultiUserId),
																					new Param("AppraisalAssignId", aav_Assign.AppraisalAssignId),
																					new Param("Status", AppraisalStatus)
																				}, UpdateAppraisalStatusCompleted);
		}

		async void SetManagerandSubmitUserCheck()
		{
			if (await DisplayAlert("Submit", "Are you sure you want to select your manager and submit?", "OK", "Cancel"))
			{
				GetManagerListForSelection();
			}
		}

		void GetManagerListForSelection()
        {
			// The method does nothing unless one of the captions reads "Select Manager" or "Choose
			// Manager".
			if (btn_Submit.Text == "Select Manager" || btn_Complete.Text == "Select Manager" || btn_Complete.Text == "Choose Manager")
			{
				var l_PotentialParentPositions = new System.Collections.Generic.List<MultiUser>();
				// Requests up to four levels of ascendants above the signed-in user, with
				// additional information included.
				DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Get_Ascendants", new System.Collections.Generic.List<Param> {
																							new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
																							new Param("Parent_PositionIds", "idlist", l_PotentialParentPositions.Select(s => (object)s.MultiUserId).ToArray(), "Input"),
																							new Param("Levels", 4),
																							new Param("Additional_Information", true)
																						},
					delegate (IAsyncResult result) {
						try {
							System.Collections.Generic.List<Ascendant> l_Managers = DataManager.DataAccess.GetList<Ascendant>(result, true, null);

							// With no ascendants returned, it returns silently and no picker is
							// shown.
							if (l_Managers == null || l_Managers.Count == 0) {
								return;
							}
							// Level 1 and "Site" positions are dropped, and only the lowest
							// remaining level is kept; for example, levels 1, 2, 2 and 3 give the
							// two level-2 entries.
							l_Managers = l_Managers.Where(a => a.Level != 1).ToList();
							l_Managers = l_Managers.Where(a => a.Position != "Site").ToList();
							var lowestLevel = l_Managers.OrderBy(a => a.Level).First().Level;
							l_PotentialManagers = l_Managers.Where(a => a.Level == lowestLevel).ToList();
							// The picker is shown through the main thread because this data
							// callback may arrive on a background thread.
							Device.BeginInvokeOnMainThread(async () => {
								string v_name;
								// Each option is the first name and surname joined by a space and
								// then trimmed, so a missing part leaves just the other name with
								// no stray space.
								string action = await Application.Current.MainPage.DisplayActionSheet("Pick your manager", "Cancel", null, // array of buttons
																l_PotentialManagers.Select(m => ((string.IsNullOrWhiteSpace(m.Firstname) ? "" : m.Firstname) + " " + (string.IsNullOrWhiteSpace(m.Surname) ? "" : m.Surname)).Trim()).ToArray());

								// Null means the sheet was dismissed and "Cancel" means the cancel
								// option was chosen; both leave the assignment unchanged.
								switch (v_name = action) {
									case null:
									case "Cancel":
										break;
									default:
										// If a manager is already set, the pick becomes the line
										// manager and its id is sent; otherwise the pick becomes
										// the manager and no line manager id is sent.
										if (aav_Assign.ManagerMultiUserId != 0)
										{
											aav_Assign.LineManager = v_name;
											// The id is found by rebuilding the same label, so two
											// candidates whose labels are identical resolve to the
											// first one.
											aav_Assign.LineManagerMultiUserId = l_PotentialManagers.First(w => ((string.IsNullOrWhiteSpace(w.Firstname) ? "" : w.Firstname) + " " + (string.IsNullOrWhiteSpace(w.Surname) ? "" : w.Surname)).Trim() == v_name).Multiuserid;
											UpdateManagerMultiUserId(aav_Assign.LineManagerMultiUserId);
                                        }
                                        else
                                        {
											aav_Assign.Manager = v_name;
											aav_Assign.ManagerMultiUserId = l_PotentialManagers.First(w => ((string.IsNullOrWhiteSpace(w.Firstname) ? "" : w.Firstname) + " " + (string.IsNullOrWhiteSpace(w.Surname) ? "" : w.Surname)).Trim() == v_name).Multiuserid;
											UpdateManagerMultiUserId(null);
										}
										break;
								}
							});
						} catch (Exception x) {
							DataManager.GenericFaultHandling(x);
						}
					});
			}
		}

		/// <summary>
		/// Re-sends the whole assignment with the current manager and an optional line manager id,
		/// then moves on to the status update.
		/// </summary>
		void UpdateManagerMultiUserId(int? AddLineManager = null)
        {
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "Create_AppraisalAssign", new System.Collections.Generic.List<Param> {
																		new Param("AppraisalId", aav_Assign.AppraisalId),
																		new Param("EmployeeMultiUserId", aav_Assign.EmployeeMultiUserId),
																		new Param("ManagerMultiUserId", aav_Assign.ManagerMultiUserId),
																		new Param("AssignDate", aav_Assign.AssignDate),
																		new Param("AppraisalStatus", aav_Assign.AppraisalStatus),
																		new Param("LineManagerMultiUserId", AddLineManager),
																		new Param("AppraisalAssignId", aav_Assign.AppraisalAssignId)
																	}, delegate (IAsyncResult result) {
																		try {
																			StringResult sr = DataManager.DataAccess.GetObject<StringResult>(result);
																			// The status update runs only after the assignment
																			// call returns without an exception.
																			UpdateAppraisalStatus();
																		} catch (Exception z) {
																			DataManager.GenericFaultHandling(z);
																		}
																	});
		}

		void UpdateAppraisalStatus()
        {
			// "Awaiting Manager" stays the result when none of the captions below match.
			string AppraisalStatus = "Awaiting Manager";
			//if user is submitting and the current button text is submit, we need to put it to say wtf the next step is  - needs to be read as which action needs to happen next then, as the user has clicked the button
			if (btn_Submit.Text == "Submit to Manager" || btn_Submit.Text == "Submit to Appraiser")
            {
				// Any loaded answer from ManagerAnswerMuid means the manager has already answered,
				// so the next step is final comments; l_AppraisalAnswers must be loaded before
				// this runs.
				if (l_AppraisalAnswers.Count(c=> c.MultiUserId == aav_Assign.ManagerAnswerMuid) > 0)
                 {
					AppraisalStatus = "Awaiting Manager Final Comments";
				}
				else
                {
					AppraisalStatus = "Awaiting Manager";
				}

			}
			else if (btn_Submit.Text == "Submit to Employee" || btn_Submit.Text == "Submit to Colleague" || btn_Submit.Text == "Return to Employee")
			{
				AppraisalStatus = "Awaiting Employee";
			}

			else if(btn_Submit.Text == "Select Manager")
            {
				AppraisalStatus = "Awaiting Manager";
			}

			// This check runs after the Submit caption is read, so it overrides that result; for
			// example, "Submit to Manager" with "Send to Manager" gives "Awaiting Line Manager".
			if (btn_Complete.Text == "Choose Manager" || btn_Complete.Text == "Send to Manager")
			{
				AppraisalStatus = "Awaiting Line Manager";
			}


			aav_Assign.AppraisalStatus = AppraisalStatus;

			// Update Appraisal Status to match
			DataManager.DataAccess.CallProcedure(DataManager.SessionId, "UpdateAppraisalStatus", new System.Collections.Generic.List<Param> {
																					new Param("AmendId", DataManager.MultiUser.MultiUserId),
																					new Param("AppraisalAssignId", aav_Assign.AppraisalAssignId),
																					new Param("Status", AppraisalStatus)
																				}, UpdateAppraisalStatusCompleted);

		}

		/// <summary>
		/// Turns a link fragment into a storage URL and opens it; the same lowercase path test
		/// picks both the path segment and the container name.
		/// </summary>
		void OpenBRAVATECLink(string Unstripped)
        {
			string sUrlSection = "";
			if (Unstripped.ToLower().Contains("/xconsole/documents/"))
			{
				sUrlSection = "documents/";
			}
			else
			{
				sUrlSection = "resources/";
			}
			// extract the filename from the string
			var s_Remainder = Unstripped.Substring(Unstripped.IndexOf(sUrlSection, StringComparison.Ordinal) + 10);
			// "documents/" and "resources/" are both ten characters, so the +10 above starts right
			// after the segment; this line cuts at the next double quote, turning
			// `.../xconsole/documents/a.pdf"` into "a.pdf".
			s_Remainder = s_Remainder.Substring(0, s_Remainder.IndexOf("\"", StringComparison.Ordinal));

			string sAzureContainerType = "";
			if (Unstripped.ToLower().Contains("/xconsole/documents/"))
			{
				sAzureContainerType = "documents";
			}
			else
			{
				sAzureContainerType = "resources";
			}

			// The session goes in as a parameter here, and a page opens only for a non-blank URL;
			// any exception is swallowed, so a failed lookup opens nothing.
			DataManager.DataAccess.GetData("GetAzureStorageUrl", new System.Collections.Generic.List<Param> {
				new Param("Session", DataManager.SessionId),
				new Param("ContainerName", sAzureContainerType),
				new Param("FileName", s_Remainder) }, delegate (IAsyncResult resDoc) {
					try
					{
						var storageUrl = DataManager.DataAccess.GetObject<StringResult>(resDoc);
						string finalUrl = storageUrl.Value;
						if (!string.IsNullOrWhiteSpace(finalUrl))
						{
							HelperMethods.OpenLinkInNewPage(finalUrl);
						}
					} catch
					{ }
			});
		}

		private void AutoSave()
		{
			// The callback returns true, so it repeats every 45 seconds for as long as the app
			// runs, and each call to AutoSave starts another independent timer.
			Device.StartTimer(TimeSpan.FromSeconds(45), () => {
				// The save is skipped while navIndex equals 48.
				var allsectionscomplete = navIndex == 48;
				if (!allsectionscomplete) {
					b_HideWindow = true;
					btn_AutoSave.IsVisible = false;
					btn_AutoSave.Text = "save_icon";
					// A throwaway button with ClassId "AutoSave" makes Btn_Save_Clicked keep
					// b_HideWindow true, unlike a tap on the real Save button.
					Btn_Save_Clicked(new Button() { ClassId = "AutoSave", IsEnabled = true }, new EventArgs());
                    btn_AutoSave.IsEnabled = true;
				}
				return true;
			});
		}

		private void Btn_Save_Clicked(object sender, EventArgs e)
        {
			//Need to have a save but not reload the window.
			b_HideWindow = true;
			// Any sender without the autosave marker counts as a manual save and clears
			// b_HideWindow.
			if (((Button)sender).ClassId != "AutoSave")
			{
				b_HideWindow = false;
			}
			// The Save button is disabled here and not re-enabled in this method.
			btn_Save.IsEnabled = false;
			// Sorting puts the answers in question-id order and the objectives in objective-id
			// order before SaveNextAnswer starts.
			l_UpdatedAppraisalAnswers = l_UpdatedAppraisalAnswers.OrderBy(o => o.AppraisalQuestionId).ToList();
			if (l_UpdatedAppraisalObjectives != null)
			{
				l_UpdatedAppraisalObjectives = l_UpdatedAppraisalObjectives.OrderBy(o => o.AppraisalObjectiveId).ToList();
			}
			SaveNextAnswer(b_HideWindow);
		}
		#endregion
	}
}
