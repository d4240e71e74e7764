/*
 * Plain data row linking two objects, each given by an id plus its configuration table id, with a
 * key id, description texts, and creator and amender ids.
 */
using System;

namespace Bravatec.Xamarin.Forms
{
	public class GenericLink
	{
		public int Id { get; set; }
		public int Object_Id { get; set; }
		public int Object_Generic_Configuration_Table_Id { get; set; }
		public int Link_Id { get; set; }
		public int Link_Generic_Configuration_Table_Id { get; set; }
		public int Generic_Configuration_Key_Id { get; set; }
		public string Link_Description { get; set; }
		public string Link_Additional { get; set; }
		public int Create_Id { get; set; }
		public DateTime Create_Date { get; set; }
		public int Amend_Id { get; set; }
	}
}
