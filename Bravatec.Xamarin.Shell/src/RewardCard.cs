/*
 * Builds a reward card page showing the signed-in user's name, card number, status and photo, with
 * a button to report the card lost or stolen. Card and photo are cached on the shared DataManager
 * (rc_RewardCard) and MultiUser (RewardCardImage), so a later page reuses them without server
 * calls. When no card is cached, the constructor calls Get_Staff_Discount_Card; its completion
 * stores the first card, updates the labels on the main thread and then loads the photo from the
 * cache or through GetImageById. Reporting a loss calls Mark_Staff_Discount_Card_Lost and, on a
 * true result, marks the cached card LOST and hides the button.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Xamarin.Forms;
using Bravatec.Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class RewardCard : Bravatec.Xamarin.Forms.Menu.MenuContainerPage
    {
        /// <summary>
        /// The shared data manager; its rc_RewardCard and the MultiUser image are the cache that
        /// every handler here reads and writes.
        /// </summary>
        DataManager DataManager;
        Label lbl_CardNo;
        Button btn_ReportStolen;
        Image img_Photo;
        Label lbl_Status;

        public RewardCard(DataManager dataManager) : base(false)
        {
            this.DataManager = dataManager;

            this.Title = "Reward Card";
            this.BackgroundColor = Color.White;

            var containerGrid = new Grid();

            // Set up Grid
            var mainStack = new Grid()
            {
                Padding = 15,
                RowSpacing = 15,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                }
            };

            // First Row
            var row1 = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = 0,
                Spacing = 10,
                Children = {
                    new Label { Text = ((MultiUser)dataManager.MultiUser).Firstname + " " + ((MultiUser)dataManager.MultiUser).Surname, FontSize = 16, TextColor=dataManager.Options.LandingPageLoginTextColor, FontAttributes=FontAttributes.Bold, HorizontalOptions=LayoutOptions.Center  },
                    new Label { Text = "Your card ID number:", FontSize = 16, TextColor=dataManager.Options.LandingPageLoginTextColor, FontAttributes=FontAttributes.Bold, HorizontalOptions=LayoutOptions.Center  },
                    (lbl_CardNo = new Label { Text = " ", TextColor=dataManager.Options.LandingPageLoginTextColor, FontSize = 35, FontAttributes=FontAttributes.Bold, HorizontalOptions=LayoutOptions.Center }),
                    (lbl_Status = new Label { Text = " ", TextColor=dataManager.Options.LandingPageLoginTextColor, FontSize = 15, VerticalOptions=LayoutOptions.Center, HorizontalOptions=LayoutOptions.Center }),
                }
            };

            // Row 0 is sized to its content, row 1 takes the remaining space for the photo, and
            // row 2 holds the button.
            mainStack.Children.Add(row1, 0, 0);
           
            //ID Photo
            img_Photo = new Image() { Aspect = Aspect.AspectFit };
            // Embedded placeholder shown until a cached or downloaded photo replaces it.
            img_Photo.Source = ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.PersonPlaceholder.png", null);

            // With a cached card the labels are filled at once, but the photo changes only if
            // RewardCardImage is also cached, because this path makes no image request.
            if(this.DataManager.rc_RewardCard != null)
            {
                SetLabels();
            }
            else
            {
                // Asks for the user's card with Active and Latest set to 1 and Id left null;
                // GetRewardCardCompleted handles the reply.
                this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Get_Staff_Discount_Card", new List<Param> {
                    new Param("Id","int",null,"Input"),
                    new Param("MultiUserId","int",((MultiUser)this.DataManager.MultiUser).MultiUserId,"Input"),
                    new Param("Active","int",1,"Input"),
                    new Param("Latest","int",1,"Input"),
                }, GetRewardCardCompleted);
            }

            mainStack.Children.Add(img_Photo, 0, 1);

            //Report Stolen/Lost Button
            btn_ReportStolen = new Button() { IsVisible = (this.DataManager.rc_RewardCard != null && this.DataManager.rc_RewardCard.Card_Type != "LOST"), Text = "Report stolen/lost card", BackgroundColor = dataManager.Options.ButtonBackground, TextColor = Color.White, FontSize = 20, FontAttributes = FontAttributes.Bold, BorderRadius = 0 };
            btn_ReportStolen.Clicked += async (object sender, EventArgs e) =>
            {
                // Nothing is sent unless the user confirms with Yes.
                if (await DisplayAlert("Are you sure?", "Are you sure you wish to report your reward card as lost/stolen?", "Yes", "Cancel"))
                {
                    // Disabled before the request so a second tap cannot submit again while it is
                    // pending.
                    btn_ReportStolen.IsEnabled = false;
                    dataManager.RecordActivity(34, "Reward Card - Report stolen or lost card");
                    this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "Mark_Staff_Discount_Card_Lost", new List<Param> {
                    new Param("MultiUserId",((MultiUser)this.DataManager.MultiUser).MultiUserId)
                }, MarkRewardCardLostCompleted);
                }
            };
            mainStack.Children.Add(btn_ReportStolen, 0, 2);

            // Get layout scrollable
            var scroller = new ScrollView { Content = mainStack };
            containerGrid.Children.Add(scroller);

            this.Content = containerGrid;
        }

        /// <summary>
        /// Changes controls, so callers run it on the main thread, and needs rc_RewardCard to be
        /// non-null; any Card_Type other than "LOST" is shown as Active.
        /// </summary>
        private void SetLabels()
        {
            lbl_CardNo.Text = this.DataManager.rc_RewardCard.Discount_Card_Number;
            lbl_Status.Text = "Status: " + (this.DataManager.rc_RewardCard.Card_Type == "LOST" ? "Lost/Stolen" : "Active");

            if (((MultiUser)DataManager.MultiUser).RewardCardImage != null)
            {
                img_Photo.Source = ImageSource.FromStream(() => new MemoryStream(((MultiUser)DataManager.MultiUser).RewardCardImage));
            }
        }

        /// <summary>
        /// Completion of the card query: a null or empty list, or a first card with Id 0, means no
        /// card and clears the cache. UI changes are queued to the main thread, and the photo
        /// lookup carries on in this callback.
        /// </summary>
        private void GetRewardCardCompleted(IAsyncResult result)
        {
            try
            {
                List<StaffDiscountCard> cards = DataManager.DataAccess.GetList<StaffDiscountCard>(result, true);
                
                if(cards == null || cards.Count == 0 || cards[0].Id == 0)
                {
                    DataManager.rc_RewardCard = null;
                }
                else
                {
                    // Only the first card is kept; any later items in the list are ignored.
                    DataManager.rc_RewardCard = cards[0];
                }
                
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (DataManager.rc_RewardCard != null)
                    {
                        SetLabels();

                        if (DataManager.rc_RewardCard.Card_Type != "LOST" && !string.IsNullOrWhiteSpace(DataManager.rc_RewardCard.Discount_Card_Number))
                        {
                            btn_ReportStolen.IsVisible = true;
                        }
                    }
                    else
                    {
                        lbl_CardNo.Text = "No card found";
                        lbl_Status.Text = "Status: N/A";
                    }
                });

                //Get the photo now
                if (((MultiUser)DataManager.MultiUser).RewardCardImage != null)
                {
                    // A cached image is shown and the method returns without a server call;
                    // otherwise, when a card exists, GetImageById is requested with its
                    // Cloud_Object_Id.
                    Device.BeginInvokeOnMainThread(() => img_Photo.Source = ImageSource.FromStream(() => new MemoryStream(((MultiUser)DataManager.MultiUser).RewardCardImage)));
                    return;
                }
                else if(DataManager.rc_RewardCard != null)
                {
                    //Get reward card photo using defined retrieval
                    DataManager.DataAccess.GetData("GetImageById", new List<Param> {
                        new Param("Session",DataManager.SessionId),
                        new Param("ImageId",DataManager.rc_RewardCard?.Cloud_Object_Id)
                    }, GetRewardCardImageCompleted);
                }
            }
            catch (Exception ee)
            {
                // Errors from reading or processing the reply go to the shared fault handler.
                DataManager.GenericFaultHandling(ee);
            }
        }

        /// <summary>
        /// Stores the downloaded bytes on MultiUser so later pages reuse them; an empty array is
        /// reset to null so the null checks elsewhere treat it as no photo and the placeholder
        /// stays.
        /// </summary>
        private void GetRewardCardImageCompleted(IAsyncResult result)
        {
            try
            {
                ((MultiUser)DataManager.MultiUser).RewardCardImage = DataManager.DataAccess.GetList<byte>(result).ToArray();

                if (((MultiUser)DataManager.MultiUser).RewardCardImage.Length == 0)
                {
                    ((MultiUser)DataManager.MultiUser).RewardCardImage = null;
                    return;
                }

                // The stream factory builds a new MemoryStream over the cached bytes on each call,
                // so the image source can be read more than once.
                Device.BeginInvokeOnMainThread(() =>
                {
                    img_Photo.Source = ImageSource.FromStream(() => new MemoryStream(((MultiUser)DataManager.MultiUser).RewardCardImage));
                });

            }
            catch (Exception ee)
            {
                DataManager.GenericFaultHandling(ee);
            }
        }

        /// <summary>
        /// Completion of the lost report. A true result marks the card LOST, refreshes the status
        /// to Lost/Stolen and hides the button; false shows an error alert, and both run on the
        /// main thread.
        /// </summary>
        private void MarkRewardCardLostCompleted(IAsyncResult result)
        {
            try
            {
                var data = DataManager.DataAccess.GetObject<BoolResult>(result);

                if (data.Value)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Changing the cached card means later pages also open with the LOST
                        // status and a hidden button.
                        DataManager.rc_RewardCard.Card_Type = "LOST";
                        SetLabels();
                        btn_ReportStolen.IsVisible = false;
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.DisplayAlert("Error", "Error reporting card lost/stolen.", "OK");
                    });
                }

            }
            catch (Exception ee)
            {
                DataManager.GenericFaultHandling(ee);
            }
        }
    }
}
