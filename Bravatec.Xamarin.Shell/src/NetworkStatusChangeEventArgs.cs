/*
 * Event data holding the previous and the new network status as two settable strings.
 */
using System;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class NetworkStatusChangeEventArgs : EventArgs
    {
        public string OldStatus { get; set; }
        public string NewStatus { get; set; }
    }
}
