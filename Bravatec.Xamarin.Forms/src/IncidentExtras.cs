/*
 * Holds one reference and value pair tied to an incident, with the creator and last amender ids
 * and their times.
 */
using System;

namespace Bravatec.Xamarin.Forms
{
	public class IncidentExtras
	{
		public int Id { get; set; }
		public int IncidentId { get; set; }
		public string Reference { get; set; }
		public string Value { get; set; }
		public int CreateId { get; set; }
		public DateTime CreateDate { get; set; }
		public int AmendId { get; set; }
		public DateTime AmendDate { get; set; }
	}
}
