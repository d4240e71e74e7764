using System;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// What Login hands on once a user is signed in: the session, the app options and the user (multi or single)
    /// </summary>
    public class LoginSuccessfulEventArgs : EventArgs
    {
        public string SessionId { get; set; }
        public Options options { get; set; }
        public MultiUserExtended MultiUserInfo { get; set; }
        /// <summary>
        /// Fully qualified because this file also imports System, and a bare Single would be
        /// ambiguous with System.Single.
        /// </summary>
        public Bravatec.Xamarin.Forms.Single SingleUserInfo { get; set; }
        public int User_Id { get; set; }
    }
}
