/*
 * Gates and launches pathway resources and evidence, redraws authorisation lists, and records
 * completed authorisations on the server for a pathway page. StartProcess and LaunchPathwayItem
 * first refuse non-members unless a multi-level config flag is set. After that check, StartProcess
 * either walks the resource's dependencies or opens it directly, and LaunchPathwayItem opens
 * external links behind a single sign-on value. DrawAuths and DrawSingleAuth read the current
 * folder from the carousel at l_Pager[0] and wait for b_CalledDependencies before adding the list
 * control. PathwayStarted picks an item by its alternative action and dispatches to a link, a list
 * redraw or the supplied callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;

namespace Bravatec.Xamarin.Shell
{
	public partial class PathwayAction : MenuContainerPage
	{
		/// <summary>
		/// Non-members continue only if at least one GenericConfigMultiLevel entry with key id 620
		/// has Value "1"; otherwise an alert is shown and nothing opens.
		/// </summary>
		private void StartProcess(PathwayItem pi, Grid g)
		{
			if(!pg_PathwayGroup.Is_Member)
			{
				if(DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 620 && c.Value == "1") == 0)
				{
					DisplayAlert("Warning!", "You must be assigned this section before accessing this resource", "OK");

					return;
				}
			}

			// Dependencies hang off the Resource pathway item whose Action_Data matches pi's, so
			// they are looked up by that item's Id rather than by pi itself.
			PathwayItem pi_Dep = DataManager.l_PathwayItems.FirstOrDefault(f => f.Action == "Resource" && f.Action_Data == pi.Action_Data);

			// The list comes from the page's l_DependencyItems; if none of the entries is from
			// table 88, the resource opens directly.
			List<Generic_Dependency> l_Deps = l_DependencyItems.Where(w => w.Object_Id == pi_Dep.Id).ToList();

			if(l_Deps.Count(c => c.Dependency_Generic_Configuration_Table_Id == 88) > 0) // 88 == Mult-User - dependency not met, use alt action
			{
				LoopThroughDependencies(l_Deps, "Resource", null, null, pi, g);
			}
			else
			{
				OpenResourceItem(pi, g);
			}
		}

		/// <summary>
		/// Shows assignments under the current carousel folder whose Action contains
		/// "authorisations", ignoring case. The assignment filter also requires
		/// i_PathwayCategoryId, while the pathway-item count does not.
		/// </summary>
		private void DrawAuths()
		{
			PathwayCarousel pc = l_Pager[0] as PathwayCarousel;

			List<AuthorisationsAssign_View> l_PathwayAssigns = l_AuthorisationAssigns.Where(w => w.Action.ToLower().Contains("authorisations") && w.Category_Id == i_PathwayCategoryId && w.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && w.Parent_Id == pc.pf_CurrentFolder.Id).ToList();
			int i_Count = DataManager.l_PathwayItems.Count(w => w.Action.ToLower().Contains("authorisations") && w.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && w.Parent_Id == pc.pf_CurrentFolder.Id);

			// The list is cleared before the count check, so a folder with no matching pathway
			// items ends with an empty list.
			sl_List.Children.Clear();

			if(i_Count > 0)
			{
				// Returning true makes the timer fire again after 250 ms, and returning false
				// stops it, so the control is added once after b_CalledDependencies becomes true.
				// l_PathwayAssigns was filtered before the timer started, so it holds the data
				// from the moment of the call.
				Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
				{
					if(b_CalledDependencies)
					{
						sl_List.Children.Add(new DrawUserAuthsList(DataManager, l_PathwayAssigns, "", "Pathway", sl_List, lbl_NoAuthorisationsMsg, null, lbl_NA, lbl_Authorise, null, l_DependencyItems));

						return false;
					}

					return true;
				});
			}
		}

		/// <summary>
		/// Works like DrawAuths but matches Action against "authorisationgroup", and builds the
		/// list control with the same arguments.
		/// </summary>
		private void DrawSingleAuth()
		{
			PathwayCarousel pc = l_Pager[0] as PathwayCarousel;

			List<AuthorisationsAssign_View> l_PathwayAssigns = l_AuthorisationAssigns.Where(w => w.Action.ToLower().Contains("authorisationgroup") && w.Category_Id == i_PathwayCategoryId && w.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && w.Parent_Id == pc.pf_CurrentFolder.Id).ToList();
			int i_Count = DataManager.l_PathwayItems.Count(w => w.Action.ToLower().Contains("authorisationgroup") && w.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && w.Parent_Id == pc.pf_CurrentFolder.Id);

			sl_List.Children.Clear();

			if(i_Count > 0)
			{
				Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
				{
					if(b_CalledDependencies)
					{
						sl_List.Children.Add(new DrawUserAuthsList(DataManager, l_PathwayAssigns, "", "Pathway", sl_List, lbl_NoAuthorisationsMsg, null, lbl_NA, lbl_Authorise, null, l_DependencyItems));

						return false;
					}

					return true;
				});
			}
		}

		/// <summary>
		/// id is compared as a string with both AuthorisationId and ParentGroupId. When a parent
		/// group matches, each level looks for the group whose ParentGroupId equals the previous
		/// level's AuthorisationGroupId, down to four levels. The assignment of the deepest group
		/// found is marked complete. Example: id "10" finds a group with AuthorisationGroupId 20;
		/// if no group has ParentGroupId 20, the assignment with AuthorisationGroupId 20
		/// (aa_Parent) is posted.
		/// </summary>
		private void StartAuthProcess(string id)
		{
			AuthorisationsAssign_View aa = DataManager.l_AuthorisationAssigns.FirstOrDefault(w => w.AuthorisationId.ToString() == id);

			AuthorisationGroups ag = DataManager.l_ParentAuthorisationGroups.FirstOrDefault(w => w.ParentGroupId.ToString() == id);

			if(ag != null && ag.AuthorisationGroupId != null)
			{
				// Assignments are matched on the group id numerically through the decimal cast,
				// while the next group is matched by comparing ToString forms.
				AuthorisationsAssign_View aa_Parent = DataManager.l_AuthorisationAssigns.FirstOrDefault(w => (decimal)w.AuthorisationGroupId == ag.AuthorisationGroupId);
				AuthorisationGroups ag_Child = DataManager.l_ParentAuthorisationGroups.FirstOrDefault(w => w.ParentGroupId.ToString() == ag.AuthorisationGroupId.ToString());

				if(ag_Child != null && ag_Child.AuthorisationGroupId != null)
				{
					AuthorisationsAssign_View aa_Child = DataManager.l_AuthorisationAssigns.FirstOrDefault(w => (decimal)w.AuthorisationGroupId == ag_Child.AuthorisationGroupId);
					AuthorisationGroups ag_Child2 = DataManager.l_ParentAuthorisationGroups.FirstOrDefault(w => w.ParentGroupId.ToString() == ag_Child.AuthorisationGroupId.ToString());

					if(ag_Child2 != null && ag_Child2.AuthorisationGroupId != null)
					{
						AuthorisationsAssign_View aa_Child2 = DataManager.l_AuthorisationAssigns.FirstOrDefault(w => (decimal)w.AuthorisationGroupId == ag_Child2.AuthorisationGroupId);
						AuthorisationGroups ag_Child3 = DataManager.l_ParentAuthorisationGroups.FirstOrDefault(w => w.ParentGroupId.ToString() == ag_Child2.AuthorisationGroupId.ToString());

						if(ag_Child3 != null && ag_Child3.AuthorisationGroupId != null)
						{
							AuthorisationsAssign_View aa_Child3 = DataManager.l_AuthorisationAssigns.FirstOrDefault(w => (decimal)w.AuthorisationGroupId == ag_Child3.AuthorisationGroupId);
							AuthorisationGroups ag_Child4 = DataManager.l_ParentAuthorisationGroups.FirstOrDefault(w => w.ParentGroupId.ToString() == ag_Child3.AuthorisationGroupId.ToString());

							if(ag_Child4 != null && ag_Child4.AuthorisationGroupId != null)
							{
								AuthorisationsAssign_View aa_Child4 = DataManager.l_AuthorisationAssigns.FirstOrDefault(w => (decimal)w.AuthorisationGroupId == ag_Child4.AuthorisationGroupId);

								// The Key joins the platform name and session id with "|-SPLIT-|".
								// Data is a single-quoted JSON-like string holding DateTime.Now in
								// the current culture's format. Each post gets a new Guid, and the
								// result callback ignores the reply.
								DataManager.DataAccess.PostData("AmendAuthorisation", new List<Param>()
								{
									new Param("Session", DataManager.SessionId),
									new Param("Key", Device.RuntimePlatform + "|-SPLIT-|" + DataManager.SessionId),
									new Param("Data", "{'AuthorisationId':'" + aa_Child4.AuthorisationId + "', 'CompletedDate':'" + DateTime.Now + "'}"),
									new Param("Guid", Guid.NewGuid())
								}, (result) => {});
							}
							else
							{
								DataManager.DataAccess.PostData("AmendAuthorisation", new List<Param>()
								{
									new Param("Session", DataManager.SessionId),
									new Param("Key", Device.RuntimePlatform + "|-SPLIT-|" + DataManager.SessionId),
									new Param("Data", "{'AuthorisationId':'" + aa_Child3.AuthorisationId + "', 'CompletedDate':'" + DateTime.Now + "'}"),
									new Param("Guid", Guid.NewGuid())
								}, (result) => {});
							}
						}
						else
						{
							DataManager.DataAccess.PostData("AmendAuthorisation", new List<Param>()
							{
								new Param("Session", DataManager.SessionId),
								new Param("Key", Device.RuntimePlatform + "|-SPLIT-|" + DataManager.SessionId),
								new Param("Data", "{'AuthorisationId':'" + aa_Child2.AuthorisationId + "', 'CompletedDate':'" + DateTime.Now + "'}"),
								new Param("Guid", Guid.NewGuid())
							}, (result) => {});
						}
					}
					else
					{
						DataManager.DataAccess.PostData("AmendAuthorisation", new List<Param>()
						{
							new Param("Session", DataManager.SessionId),
							new Param("Key", Device.RuntimePlatform + "|-SPLIT-|" + DataManager.SessionId),
							new Param("Data", "{'AuthorisationId':'" + aa_Child.AuthorisationId + "', 'CompletedDate':'" + DateTime.Now + "'}"),
							new Param("Guid", Guid.NewGuid())
						}, (result) => {});
					}
				}
				else
				{
					DataManager.DataAccess.PostData("AmendAuthorisation", new List<Param>()
					{
						new Param("Session", DataManager.SessionId),
						new Param("Key", Device.RuntimePlatform + "|-SPLIT-|" + DataManager.SessionId),
						new Param("Data", "{'AuthorisationId':'" + aa_Parent.AuthorisationId + "', 'CompletedDate':'" + DateTime.Now + "'}"),
						new Param("Guid", Guid.NewGuid())
					}, (result) => {});
				}
			}
			else
			{
				// No parent group has this id, so the assignment matched directly by
				// AuthorisationId is posted.
				DataManager.DataAccess.PostData("AmendAuthorisation", new List<Param>()
				{
					new Param("Session", DataManager.SessionId),
					new Param("Key", Device.RuntimePlatform + "|-SPLIT-|" + DataManager.SessionId),
					new Param("Data", "{'AuthorisationId':'" + aa.AuthorisationId + "', 'CompletedDate':'" + DateTime.Now + "'}"),
					new Param("Guid", Guid.NewGuid())
				}, (result) => {});
			}
		}

		/// <summary>
		/// Both counts compare ids with Action_Data as strings. They are held only in local
		/// variables.
		/// </summary>
		private void GetAuthGroupStarted(PathwayItem pitem)
		{
			int i_CountCompleted = DataManager.l_AuthorisationAssigns.Count(f => f.AuthorisationId.ToString() == pitem.Action_Data && f.AuthorisedDate != null); // Get the count of all completed, assigned auths
			int i_CountCompleted_Group = DataManager.l_AuthorisationAssigns.Count(w => w.AuthorisationGroupId.ToString() == pitem.Action_Data && w.AuthorisedDate == null); // Get the count of all outstanding, assigned groups
		}

		/// <summary>
		/// Takes the first item in the current folder and category whose AlternativeAction contains
		/// s_Type, with case-sensitive matching. It then switches on the lowercased
		/// AlternativeAction, and a runs when nothing matches or the action is not handled.
		/// </summary>
		private void PathwayStarted(string s_Type, Action a)
		{
			PathwayCarousel pc = l_Pager[0] as PathwayCarousel;

			PathwayItem pi = DataManager.l_PathwayItems.FirstOrDefault(w => w.AlternativeAction.Contains(s_Type) && w.Category_Id == i_PathwayCategoryId && w.Pathway_Group_Id == pc.pf_CurrentFolder.Pathway_Group_Id && w.Parent_Id == pc.pf_CurrentFolder.Id);

			if(pi != null)
			{
				switch(pi.AlternativeAction.ToLower())
				{
					case "external links":
						// AlternativeAction_Data must be an absolute URI, or the Uri constructor
						// throws.
						Device.OpenUri(new Uri(pi.AlternativeAction_Data, UriKind.Absolute));
						break;
					case "authorisations":

						DrawAuths();

						break;
					case "authorisationgroup":

						DrawSingleAuth();

						break;
					default:
						a();
						break;
				}
			}
			else
			{
				a();
			}
		}

		/// <summary>
		/// Uses the same membership gate as StartProcess but with config key 622. After the gate,
		/// only s_Type "External Links" leads to any action.
		/// </summary>
		private void LaunchPathwayItem(string s_Type, PathwayItem pi)
		{
			if(!pg_PathwayGroup.Is_Member)
			{
				if(DataManager.MultiUser.GenericConfigMultiLevel.Count(c => c.Generic_Configuration_Key_Id == 622 && c.Value == "1") == 0)
				{
					DisplayAlert("Warning!", "You must be assigned this section before accessing this evidence", "OK");

					return;
				}
			}

			if(s_Type == "External Links")
			{
				// Without a MultiUser, the SSO request is keyed with "0".
				string s_Key = DataManager.MultiUser != null ? DataManager.MultiUser.MultiUserId.ToString() : "0";

				try
				{
					// The reply holds an SSO value, which is added with "?multiuserid=...&SSO=..."
					// to pi.Action_Data. BeginInvokeOnMainThread puts both the link opening and
					// the failure alert on the UI thread.
					DataManager.DataAccess.GetData("SsoSet", new List<Param>()
					{
						new Param("Session", DataManager.SessionId),
						new Param("Key", s_Key),
						new Param("Guid", "Launch Dashboard" + Device.RuntimePlatform)
					}, (result) =>
					{
						try
						{
							string s_Sso = DataManager.DataAccess.GetObject<StringResult>(result).Value;
							string s_Uri = pi.Action_Data + "?multiuserid=" + DataManager.MultiUser.MultiUserId + "&SSO=" + s_Sso;

							Device.BeginInvokeOnMainThread(() =>
							{
								Device.OpenUri(new Uri(s_Uri, UriKind.Absolute));
							});
						}
						catch(Exception)
						{
							Device.BeginInvokeOnMainThread(() =>
							{
								// Any exception while reading the SSO value or building the Uri
								// ends here, so the link is not opened.
								DisplayAlert("Oops", "Something went wrong when launching an external link.", "OK");
							});
						}
					});
				}
				catch
				{
				}
			}
		}
	}
}
