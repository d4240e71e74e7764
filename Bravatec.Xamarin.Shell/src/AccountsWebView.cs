using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Page that holds the web view of the hosted account (sign-in) pages. Login puts its web view on the
    /// account URL in Content; that web view hands the app-link with the Token back to Login.
    /// </summary>
    public class AccountsWebView : ContentPage
    {
        public AccountsWebView()
        {
            // Only sets the title. Login puts the web view into Content.
            Title = "Sign In";
        }
    }
}
