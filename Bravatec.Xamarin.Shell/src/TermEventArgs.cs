using System;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Outcome of loading or agreeing to the terms and conditions
	/// </summary>
	public class TermEventArgs : EventArgs
	{
		public DataManager DataManager { get; set; }

		/// <summary>
		/// The manager that raised the event (agree through it)
		/// </summary>
		public TermsManager Instance { get; set; }

		/// <summary>
		/// The server call failed
		/// </summary>
		public bool Error { get; set; }

		/// <summary>
		/// The user has agreed to the current terms (or there are none)
		/// </summary>
		public bool Agreed { get; set; }

		/// <summary>
		/// Last row returned by Get_Terms. Null when there are none, when nobody is signed in, or
		/// when loading failed.
		/// </summary>
		public TermsManager.Term CurrentTerm { get; set; }

		/// <summary>
		/// Resource of the full terms document, 0 when there is none
		/// </summary>
		public int ResourceId { get; set; }

		/// <summary>
		/// Read from DataManager.MultiUser when the event is built, so it is null if nobody is
		/// signed in.
		/// </summary>
		public MultiUserExtended User { get; set; }
	}
}
