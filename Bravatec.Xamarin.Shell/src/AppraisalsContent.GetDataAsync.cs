/*
 * Overrides the page's data-loading hook with an asynchronous no-op, so nothing is fetched, online
 * or offline.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        protected async override Task GetDataAsync( bool OffLine = false)
        {
            // Delay of zero completes at once, giving the async override an awaited task without
            // doing work.
            await Task.Delay( 0);
        }
    }
}
