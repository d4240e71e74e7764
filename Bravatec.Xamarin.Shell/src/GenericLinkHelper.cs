using System;
using System.Collections.Generic;
using System.Linq;

using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Checks the generic links that restrict an item (a pathway item) to users
	/// </summary>
	public class GenericLinkHelper
	{
		/// <summary>
		/// Generic configuration table of multi users: a link to it names a user the item is for
		/// </summary>
		private const int MULTI_USER_TABLE_ID = 2;

		private DataManager DataManager;
		private List<GenericLink> l_Links;

		public GenericLinkHelper(DataManager dataManager, List<GenericLink> links)
		{
			DataManager = dataManager;
			// A null list counts as no links, so the item is allowed.
			l_Links = links ?? new List<GenericLink>();
		}

		/// <summary>
		/// Answers whether the logged in user may open the item: true when the item has no user links or one of them is the user.
		/// OnError gets the exception when the check fails.
		/// </summary>
		public void CheckForUserLinks(Action<bool> OnResult, Action<Exception> OnError)
		{
			bool b_Allowed;

			try
			{
				// Only links to the multi user table restrict the item; links to any other table
				// are ignored.
				List<GenericLink> l_UserLinks = l_Links.Where(w => w.Link_Generic_Configuration_Table_Id == MULTI_USER_TABLE_ID).ToList();

				// When there are user links but no logged-in MultiUser, the answer is false.
				b_Allowed = l_UserLinks.Count == 0
					|| (DataManager.MultiUser != null && l_UserLinks.Any(a => a.Link_Id == DataManager.MultiUser.MultiUserId));
			}
			catch (Exception ex)
			{
				OnError(ex);
				return;
			}

			// Kept outside the try, so an exception thrown by OnResult goes to the caller and
			// never to OnError.
			OnResult(b_Allowed);
		}
	}
}
