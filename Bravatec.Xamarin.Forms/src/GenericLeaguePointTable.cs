/*
 * Plain data row of an integer point Value given to a user, with notes, parent id and text, table
 * id, creator and creation time.
 */
using System;

namespace Bravatec.Xamarin.Forms
{
	public class GenericLeaguePointTable
	{
		public int Id { get; set; }
		public int Parent_Id { get; set; }
		public int Generic_Configuration_Table_Id { get; set; }
		public int MultiId { get; set; }
		public int MultiUserId { get; set; }
		public int Value { get; set; }
		public string Notes { get; set; }
		public string Parent_Information { get; set; }
		public int Create_Id { get; set; }
		public DateTime Create_Date { get; set; }
	}
}
