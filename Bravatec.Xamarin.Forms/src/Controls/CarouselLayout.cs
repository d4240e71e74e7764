/*
 * A horizontal scroll view whose children sit side by side with no spacing; setting SelectedIndex
 * scrolls to that child, and manual scrolling updates the index from the scroll offset.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Forms.Controls
{
	/// <summary>
	/// A horizontal scroller of pages, one page wide each; SelectedIndex follows the scrolling.
	/// </summary>
	public class CarouselLayout : ScrollView
	{
		readonly StackLayout sl_Items;
		int i_SelectedIndex;

		public CarouselLayout()
		{
			Orientation = ScrollOrientation.Horizontal;
			sl_Items = new StackLayout
			{
				Orientation = StackOrientation.Horizontal,
				Spacing = 0
			};
			Content = sl_Items;
			Scrolled += CarouselLayout_Scrolled;
		}

		public IList<View> Children
		{
			get { return sl_Items.Children; }
		}

		public int SelectedIndex
		{
			get { return i_SelectedIndex; }
			set
			{
				// Unchanged or out-of-range values are ignored, and nothing scrolls.
				if (value == i_SelectedIndex || value < 0 || value >= Children.Count)
				{
					return;
				}

				i_SelectedIndex = value;
				// The animated scroll is not awaited, so the setter returns before it ends.
				ScrollToAsync(Children[value], ScrollToPosition.Center, true);
			}
		}

		void CarouselLayout_Scrolled(object sender, ScrolledEventArgs e)
		{
			if (Width <= 0 || Children.Count == 0)
			{
				return;
			}

			// Assumes each child is one view width wide; adding half a width rounds to the nearest
			// page, e.g. Width 400 and ScrollX 250 give (250+200)/400 = 1.
			int index = (int)((ScrollX + Width / 2) / Width);
			if (index < 0)
			{
				index = 0;
			}
			else if (index >= Children.Count)
			{
				index = Children.Count - 1;
			}
			// Writing the field directly means scrolling never calls ScrollToAsync again.
			i_SelectedIndex = index;
		}
	}
}
