using System;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
	/// <summary>
	/// Scroll view for scrolling through Appraisals
	/// </summary>
	internal class AppraisalScroller : ScrollView
	{
		// Declare Private Objects
		double d_LastScrollY;




		public AppraisalScroller()
		{
			// Each Scrolled event starts its own one-second timer, so several may poll at once;
			// each stops once ScrollY is unchanged between two ticks.
			this.Scrolled += delegate (object sender, ScrolledEventArgs e)
			{
				// Periodically check if the scroll has stopped, and if so invalidate the view (needed to correct for stacklayout-rendering bugs in Android)
				Device.StartTimer(TimeSpan.FromSeconds(1), () =>
				{
					// If the last and current scroll positions are the same, then we have stopped scrolling
					if (this.ScrollY == d_LastScrollY)
					{
						// If the content is an extended stacklayout, invalidate the measure area (in order to correct for bugs in Android and iOS)
						if (this.Content is Bravatec.Xamarin.Forms.StackLayoutExtended) ((Bravatec.Xamarin.Forms.StackLayoutExtended)this.Content).ForceInvalidateMeasure();
						return false;
					}
					else
					{
						// Remember this position and keep polling.
						d_LastScrollY = this.ScrollY;
						return true;
					}
				});
			};
		}

	}
}
