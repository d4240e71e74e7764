/*
 * Plain data row for an authorisation group with its parent id, description, display order, expiry
 * flag and GUIDs.
 */
using System;

namespace Bravatec.Xamarin.Forms
{
	public class AuthorisationGroups
	{
		public decimal? AuthorisationGroupId { get; set; }
		public decimal ParentGroupId { get; set; }
		public string Description { get; set; }
		public int DisplayOrder { get; set; }
		public int Expired { get; set; }
		public string GroupGUID { get; set; }
		public string ChildGUID { get; set; }

		/// <summary>
		/// Convert.ToInt32 turns a null id into 0 and rounds a fractional one to the nearest even
		/// integer.
		/// </summary>
		public int GetAuthorisationGroupIdAsInt()
		{
			return Convert.ToInt32(AuthorisationGroupId);
		}
	}
}
