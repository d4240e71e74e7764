using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// One row of a task sheet list (ListViewTaskSheetViewCell binds to these members): two lines of text, the points
	/// scored out of the maximum, a status colour and a three-part progress bar.
	/// </summary>
	public class Marker
	{
		public string RowTopText { get; set; }
		public string RowBottomText { get; set; }
		/// <summary>
		/// Shown as CurrentPoints out of MaxPoints.
		/// </summary>
		public int CurrentPoints { get; set; }
		public int MaxPoints { get; set; }
		public Color StatusColor { get; set; }
		public Color TextColour { get; set; }
		public Color DividerColour { get; set; }
		public Color BackgroundColour { get; set; }
		/// <summary>
		/// Each ColN width pairs with ColNColour to form one segment of the three-part progress
		/// bar.
		/// </summary>
		public GridLength Col1Width { get; set; }
		public GridLength Col2Width { get; set; }
		public GridLength Col3Width { get; set; }
		public Color Col1Colour { get; set; }
		public Color Col2Colour { get; set; }
		public Color Col3Colour { get; set; }
	}
}
