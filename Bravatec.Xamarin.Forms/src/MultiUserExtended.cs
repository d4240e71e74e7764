using System.Collections.Generic;
using System.Linq;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// The logged in user: the MultiUser row plus what the login works out (position, site, configuration, features)
	/// </summary>
	public class MultiUserExtended : MultiUser
	{
		/// <summary>
		/// Adds what the login works out on top of the MultiUser row. The MultiUser fields are
		/// inherited unchanged.
		/// </summary>
		public int UserId { get; set; }
		public string Position { get; set; }
		public string Site { get; set; }
		public string NotificationEmail { get; set; }
		public int EventTrainerId { get; set; }
		public bool HasSiteDescendants { get; set; }

		/// <summary>
		/// Generic configuration of the user's position
		/// </summary>
		public List<Generic_Configuration> GenericConfigPosition { get; set; } = new List<Generic_Configuration>();

		/// <summary>
		/// Unlike the configuration lists, this one has no initialiser and is null until assigned.
		/// </summary>
		public List<NotificationBubble> NotificationBubbles { get; set; }

		public bool ManagerOnlyCerts { get; set; }
		public bool ManagerOnlyAuths { get; set; }
		public bool IsSocialLearningReviewer { get; set; }
		public bool ShowAppraisals { get; set; }
		public bool ShowAppraisalsButton { get; set; }
		public bool ShowStaffAppraisalsButton { get; set; }
		public bool ShowAuthorisations { get; set; }
		public bool ShowAuthorisationsButton { get; set; }
		public bool ShowManagerAuths { get; set; }
		public bool ShowEventTrainerButton { get; set; }
		public bool ShowIncidentsButton { get; set; }
		public bool ShowSurveys { get; set; }
		public bool ShowSurveysButton { get; set; }
		public bool ShowSummatives { get; set; }
		public bool ShowIntroCards { get; set; }
		public bool ShowTrainingNeed { get; set; }
		public bool ShowTrainingPerformance { get; set; }
		public bool ShowOneToOneLessons { get; set; }
		public bool ShowOneToOneLessonTutorPage { get; set; }
		public bool ShowHSForms { get; set; }
		public bool ShowHSRAs { get; set; }
		public bool ShowHSAIs { get; set; }
		public bool ShowHSTAs { get; set; }
		public string FindATutorButton_Ouc { get; set; }
		public string OneOnOneLessonButton_Ouc { get; set; }

		/// <summary>
		/// True when the company, site or user configuration has the key with this value
		/// </summary>
		public bool HasGenericConfigKey(int keyId, string value)
		{
			// Key and value must both match exactly, with case counted. An empty list gives false.
			// Assigning null to the list makes this throw.
			return GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == keyId && a.Value == value);
		}

		/// <summary>
		/// True when the position configuration has the key with this value
		/// </summary>
		public bool HasGenericConfigKeyPosition(int keyId, string value)
		{
			// Same rules as HasGenericConfigKey, applied to the position list.
			return GenericConfigPosition.Any(a => a.Generic_Configuration_Key_Id == keyId && a.Value == value);
		}

		/// <summary>
		/// True when the configuration marks the key with this text, e.g. "coming soon", in any case
		/// </summary>
		public bool GenericConfigKeyComingSoon(int keyId, string value)
		{
			// Only the stored value is lowered. The argument is compared as given, so it must be
			// passed in lower case: "coming soon" matches "Coming Soon", while "Coming Soon"
			// matches nothing. Entries with a null value are skipped.
			return GenericConfigMultiLevel.Any(a => a.Generic_Configuration_Key_Id == keyId && a.Value != null && a.Value.ToLower() == value);
		}
	}
}
