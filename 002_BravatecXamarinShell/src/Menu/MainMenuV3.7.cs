using System;
using System.Collections.Generic;
using System.Linq;
using Application = Xamarin.Forms.Application;
using Grid = Xamarin.Forms.Grid;

using Bravatec.Xamarin.Forms;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell.Menu
{
    /// <summary>
    /// current menu version
    /// </summary>
    public partial class MainMenuV3 : BaseMenuData
    {
        private bool b_StopSpam = false;

        private async void OnItemTapped_initv3(object sender, EventArgs e)
        { 
            DataManager da_datamanager = this.DataManager;
            
            Device.StartTimer(TimeSpan.FromMilliseconds(250), () =>
            {
                b_StopSpam = false;
                return false; 
            });

            if (!b_StopSpam)
            {
                b_StopSpam = true;

                var nav = Application.Current.MainPage;
                var l_pages = nav.Navigation.NavigationStack.Reverse().ToList();
                foreach (var lvp in l_pages)
                {
                    if (!(lvp is Bravatec.Xamarin.Forms.Menu.Menu))
                    {
                        if (Device.RuntimePlatform == "iOS")
                        {
                            nav.Navigation.RemovePage(lvp);
                        }
                        else
                        {
                            await Application.Current.MainPage.Navigation.PopAsync();
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                l_pages = null;
                GC.Collect();

                Grid fr_sender = (Grid)sender;
                
                Label l_check = (Label)fr_sender.Children.FirstOrDefault(f => f is Label);
                if (l_check == null || l_check.TextColor != o_options.PrimaryAppColour)
                {
                    if (_settingsManager != null && _settingsManager.InternetConnectionStatus() != "no connection")
                    { 
                        o_options.FooterFocus = fr_sender.AutomationId;
                        switch (fr_sender.ClassId)
                        {
                            case "Home":
                                if (da_datamanager.b_ShowActivityBubble != ActivityBubbleShowing)
                                {
                                    await Application.Current.MainPage.Navigation.PushModalAsync(new LanlaLia.Pages.NavContainer(da_datamanager));
                                }
                                break;
                            case "Courses":
                                await Application.Current.MainPage.Navigation.PushAsync(new Pages.Courses.Courses(da_datamanager));
                                break;
                            case "Bookshelf":
                                await Application.Current.MainPage.Navigation.PushAsync(new Classes.Bookshelf(da_datamanager));
                                break;
                            case "Stats":
                                await Application.Current.MainPage.Navigation.PushAsync(new Stats(da_datamanager));
                                break;
                            case "Profile":
                                await Application.Current.MainPage.Navigation.PushAsync(new Pages.UserProfile(da_datamanager, DataManager.MultiUser.MultiUserId));
                                break;
                            case "News":
                                await Application.Current.MainPage.Navigation.PushAsync(new Bravatec.Xamarin.Shell.Pages.News.NewsPage(da_datamanager));
                                break;
                            case "Messages":
                                await Application.Current.MainPage.Navigation.PushAsync(new Pages.MessagesPage(da_datamanager));
                                break;
                            case "Activity":
                                await Application.Current.MainPage.Navigation.PushAsync(new Pages.ActivityCenter(da_datamanager));
                                break;
                            default:
                                o_options.FooterClick(fr_sender.ClassId);
                                break;
                            }
                    }
                    else
                    {
                        await Application.Current.MainPage.DisplayAlert("No internet connection available", "Unavailable in offline mode", "OK");
                    }
                }    
            } 
        }

        /// <summary>
        /// Logs out when the terms were not agreed to, otherwise closes the modal
        /// </summary>
        /// <param name="b_error"></param>
        /// <param name="b_agreed"></param>
        private async void Get_LogoutOrPopModal(bool b_error, bool b_agreed)
        {

            if (b_error || !b_agreed)
            { 
                await Application.Current.MainPage.DisplayAlert("Login Failed",
                    "Please accept our terms and conditions to continue!",
                    "OK");
                DataManager.Logout(this); 
            }
            else
            {
                //close modal
                await Application.Current.MainPage.Navigation.PopModalAsync();
            }
        }

        /// <summary>
        /// Opens the configured link for a social item, or the default link when none is configured
        /// </summary>
        /// <param name="fr_Sender"></param>
        /// <param name="keyId"></param>
        /// <param name="DefaultLink"></param>
        private async void OpenSocialLink(Frame fr_Sender, int keyId, string DefaultLink)
        {
            string OpenLink = null;
            List<Generic_Configuration> l_Links = DataManager.MultiUser.GenericConfigMultiLevel
                .Where(f => f.Generic_Configuration_Key_Id == keyId).ToList();

            if (l_Links.Count == 0)
            {
                Device.OpenUri(new Uri(DefaultLink));
                return;
            }

            if (l_Links.Count == 1)
            {
                OpenLink = l_Links.First().Value;
            }
            else if (l_Links.Count > 1)
            {
                OpenLink = await Application.Current.MainPage.DisplayActionSheet("Open Link", "Cancel", null,
                    l_Links.Select(t => t.Value).ToArray());
                if (OpenLink == "Cancel")
                {
                    return;
                }
            }

            if (OpenLink != null)
            {
                if (fr_Sender.ClassId == "LinkedIn" && !LinkedInAuthorisation)
                {
                    if (await Application.Current.MainPage.DisplayAlert("Warning",
                        "LinkedIn encourages all users to be logged in to their account before accessing public pages. You will not be authorised to see this page otherwise.",
                        "Continue", "Cancel"))
                    {
                        Device.OpenUri(new Uri(OpenLink));
                    }
                }
                else
                {
                    Device.OpenUri(new Uri(OpenLink));
                }
            }
            else
            {
                Device.OpenUri(new Uri(DefaultLink));
            }
        }
    }
}
