/*
 * An Editor that asks for re-measurement on each text change, so its height follows the text.
 */
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms
{
	public class EditorAutoHeight : Editor
	{
		public EditorAutoHeight()
		{
			TextChanged += (sender, e) => InvalidateMeasure();
		}
	}
}
