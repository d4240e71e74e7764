using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// Holds the logged in session: the session id, the app options, the user and the DataAccess used to talk to the webservice.
	/// Apps derive their own DataManager from this one.
	/// </summary>
	public class DataManager
	{
		/// <summary>
		/// User type ids as used by the activity procedures
		/// </summary>
		private const int MULTI_USER_TYPE_ID = 2;
		private const int SINGLE_USER_TYPE_ID = 29;

		/// <summary>
		/// Protected so derived DataManagers can use the options directly; the Options property
		/// reads and writes this same field.
		/// </summary>
		protected Options _options;

		/// <summary>
		/// These lists start empty, not null, so callers can enumerate them before any data has
		/// been loaded.
		/// </summary>
		public List<AuthorisationsAssign_View> l_AuthorisationAssigns = new List<AuthorisationsAssign_View>();
		public List<AuthorisationGroups> l_ParentAuthorisationGroups = new List<AuthorisationGroups>();
		public List<GenericLink> l_PathwayItemGenericLinks = new List<GenericLink>();
		public List<Resources> l_AllResources = new List<Resources>();

		/// <summary>
		/// Creates the data manager for a logged in user
		/// </summary>
		/// <param name="sessionId">Session returned by the login</param>
		/// <param name="options">App options</param>
		/// <param name="multiUser">The logged in multi user, null for a single user</param>
		/// <param name="singleUser">The logged in single user, null for a multi user</param>
		/// <param name="dataAccess">DataAccess to use, a new one when null</param>
		public DataManager(string sessionId, Options options, MultiUserExtended multiUser, Single singleUser, DataAccess dataAccess = null)
		{
			SessionId = sessionId;
			_options = options;
			MultiUser = multiUser;
			SingleUser = singleUser;
			// A DataAccess is always set here; RecordActivity makes a new one if the public setter
			// later clears it.
			DataAccess = dataAccess ?? new DataAccess();
		}

		/// <summary>
		/// The session id sent with every webservice call
		/// </summary>
		public string SessionId { get; private set; }

		public Options Options
		{
			get => _options;
			set => _options = value;
		}

		/// <summary>
		/// The logged in multi user, null when a single user is logged in
		/// </summary>
		public MultiUserExtended MultiUser { get; private set; }

		/// <summary>
		/// The logged in single user, null when a multi user is logged in
		/// </summary>
		public Single SingleUser { get; private set; }

		public DataAccess DataAccess { get; set; }

		/// <summary>
		/// The configuration batch asked for with keyed generic configurations (Get_Keyed_Generic_Configurations)
		/// </summary>
		public string DefaultBatch { get; set; }

		/// <summary>
		/// Records what the user did in the app against the logged in user
		/// </summary>
		/// <param name="activityId">Activity type, e.g. EventHub.ButtonClickId</param>
		/// <param name="description">What was done, e.g. "Menu Button - Courses"</param>
		public void RecordActivity(int activityId, string description)
		{
			// With no session, or with neither user, there is nothing to record against, so the
			// call is skipped without error.
			if (SessionId == null || (MultiUser == null && SingleUser == null))
			{
				return;
			}

			if (DataAccess == null)
			{
				DataAccess = new DataAccess();
			}

			// Asynchronous: this returns at once and the reply is read in RecordActivityCompleted.
			// MultiUser wins when both users are set.
			DataAccess.CallProcedure(SessionId, "RecordActivity", new List<Param>
			{
				new Param("User_Id", MultiUser != null ? MultiUser.MultiUserId : SingleUser.SingleId),
				new Param("User_Type_Id", MultiUser != null ? MULTI_USER_TYPE_ID : SINGLE_USER_TYPE_ID),
				new Param("Activity_Id", activityId),
				new Param("Description", description)
			}, RecordActivityCompleted);
		}

		private void RecordActivityCompleted(IAsyncResult result)
		{
			try
			{
				// Read only so that webservice errors surface here; the returned value is not
				// used.
				DataAccess.GetObject<StringResult>(result);
			}
			catch (Exception ex)
			{
				// Recording is in the background, the user is not told
				Crashes.TrackError(ex);
			}
		}
	}
}
