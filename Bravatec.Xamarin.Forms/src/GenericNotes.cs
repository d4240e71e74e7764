/*
 * Plain data row of a note on a parent row of a given table, with its last amender and time.
 */
using System;

namespace Bravatec.Xamarin.Forms
{
	public class GenericNotes
	{
		public int Id { get; set; }
		public int Parent_Id { get; set; }
		public int Table_Id { get; set; }
		public string Note { get; set; }
		public int Amend_Id { get; set; }
		public DateTime Amend_Date { get; set; }
	}
}
