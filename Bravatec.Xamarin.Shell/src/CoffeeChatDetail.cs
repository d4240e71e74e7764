/*
 * Shows one coffee chat on its own page. The constructor builds a scrolling stack with a topic
 * colour bar, caption and value rows, an Attachments button and a spinner. Each time the page
 * appears it starts two separate API reads: one fills the rows, and the other stores the
 * attachment list in l_Attachments and puts its count on the button. The Attachments page is
 * handed this page so it can read l_Attachments and call GetAttachments again. Both reads are
 * async void and are not awaited, so they run side by side and can finish in either order.
 */
using Bravatec.Core.Models.Api.CoffeeChat;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell.Classes;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// One coffee chat: its topic, time, people, status, location and notes (GET /v1/coffeechat/{id}) and its attachments
    /// (GET /v1/coffeechat/{id}/attachments), which the Attachments page lists and adds to
    /// </summary>
    public class CoffeeChatDetail : MenuContainerPage
    {
        /// <summary>
        /// Set once in the constructor; Api is built from the same DataManager so both use the same
        /// session.
        /// </summary>
        readonly DataManager DataManager;
        readonly Api Api;
        readonly int i_CoffeeChatId;

        /// <summary>
        /// Stays null until the first successful attachments call, so any reader must allow for
        /// null.
        /// </summary>
        public List<CoffeeChatAttachment> l_Attachments;

        BoxView bv_TopicColour;
        Label lbl_Topic, lbl_Date, lbl_Time, lbl_Requester, lbl_Recipients, lbl_Status, lbl_Location, lbl_Notes;
        Button btn_Attachments;
        ActivityIndicator ai_Loading;

        public CoffeeChatDetail(DataManager dataManager, int coffeeChatId) : base(false)
        {
            DataManager = dataManager;
            i_CoffeeChatId = coffeeChatId;
            Api = new Api(dataManager);

            Title = "COFFEE CHAT";

            NavigationPage.SetHasNavigationBar(this, true);
            // Only iOS gets the navigation bar's back button.
            NavigationPage.SetHasBackButton(this, Device.RuntimePlatform == Device.iOS);

            BackgroundColor = DataManager.Options.PageBackground;

            var sl_Details = new StackLayout { Padding = new Thickness(15), Spacing = 10 };

            // Starts as a grey bar and is recoloured only when the chat has a non-blank
            // TopicColour.
            bv_TopicColour = new BoxView { HeightRequest = 6, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = Color.FromHex("CCCCCC") };
            sl_Details.Children.Add(bv_TopicColour);

            lbl_Topic = new Label { FontSize = 18, FontAttributes = FontAttributes.Bold, TextColor = DataManager.Options.CoffeeChatDarkText };
            sl_Details.Children.Add(lbl_Topic);

            // Each call adds a row and returns its empty value label, which GetCoffeeChat fills in
            // later. The order of these calls sets the order of the rows on screen.
            lbl_Date = AddDetail(sl_Details, "Date");
            lbl_Time = AddDetail(sl_Details, "Time");
            lbl_Requester = AddDetail(sl_Details, "Requested by");
            lbl_Recipients = AddDetail(sl_Details, "With");
            lbl_Status = AddDetail(sl_Details, "Status");
            lbl_Location = AddDetail(sl_Details, "Location");
            lbl_Notes = AddDetail(sl_Details, "Notes");

            btn_Attachments = new Button
            {
                Text = "Attachments",
                Margin = new Thickness(0, 15, 0, 0),
#pragma warning disable CS0618 // Type or member is obsolete
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontSize = DataManager.Options.PrimaryTextSize,
                CornerRadius = DataManager.Options.MainButtonBorders
#pragma warning restore CS0618 // Type or member is obsolete
            };
            // Passing this lets the Attachments page use l_Attachments and call GetAttachments
            // after an upload.
            btn_Attachments.Clicked += async (sender, e) =>
            {
                await Navigation.PushAsync(new Attachments(DataManager, i_CoffeeChatId, this));
            };
            sl_Details.Children.Add(btn_Attachments);

            // The spinner sits below the button and is running from the start; only GetCoffeeChat
            // stops it.
            ai_Loading = new ActivityIndicator { IsRunning = true, IsVisible = true, HorizontalOptions = LayoutOptions.Center, Color = DataManager.Options.ActivityIndicatorColor };
            sl_Details.Children.Add(ai_Loading);

            Content = new ScrollView { Content = sl_Details };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // These run on every appearance, so coming back from the Attachments page reloads both
            // the details and the count.
            GetCoffeeChat();
            GetAttachments(i_CoffeeChatId);
        }

        /// <summary>
        /// Adds a two-column row: a fixed 110-unit column holding "caption:" in the light colour,
        /// and a star column holding the value label it returns.
        /// </summary>
        Label AddDetail(StackLayout sl_Details, string caption)
        {
            var g_Row = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(110) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            g_Row.Children.Add(new Label { Text = caption + ":", FontSize = 14, TextColor = DataManager.Options.CoffeeChatLightText }, 0, 0);

            var lbl_Value = new Label { FontSize = 14, TextColor = DataManager.Options.CoffeeChatDarkText };
            g_Row.Children.Add(lbl_Value, 1, 0);

            sl_Details.Children.Add(g_Row);

            return lbl_Value;
        }

        async void GetCoffeeChat()
        {
            var (success, chat) = await Api.CallApiAsync<CoffeeChatSummary>($"/v1/coffeechat/{i_CoffeeChatId}", RequestMethod.GET);

            // The spinner is stopped before the result is checked, so it also stops when the call
            // fails.
            ai_Loading.IsRunning = false;
            ai_Loading.IsVisible = false;

            // When the call fails or returns no body, the labels keep their previous values, which
            // are empty on the first load.
            if (!success || chat == null)
            {
                await DisplayAlert("Something went wrong", "An error occurred while trying to retrieve the requested data. Please check your connection and try again.", "OK");
                return;
            }

            if (!string.IsNullOrWhiteSpace(chat.TopicColour))
                bv_TopicColour.BackgroundColor = Color.FromHex(chat.TopicColour);

            lbl_Topic.Text = chat.Topic;
            // The date is day-first and the times are 24-hour, for example "14:30 - 15:00".
            lbl_Date.Text = chat.StartTime.ToString("dd/MM/yyyy");
            lbl_Time.Text = chat.StartTime.ToString("HH:mm") + " - " + chat.EndTime.ToString("HH:mm");
            lbl_Requester.Text = chat.IsYours ? "You" : chat.RequesterName;
            // A null recipient list shows as empty text; otherwise the names are joined with ", ".
            lbl_Recipients.Text = chat.RecipientNames != null ? string.Join(", ", chat.RecipientNames) : "";
            // Shows the status enum's name, with " (Archived)" appended for archived chats.
            lbl_Status.Text = chat.Status.ToString() + (chat.Archived ? " (Archived)" : "");
            lbl_Location.Text = chat.Location;
            lbl_Notes.Text = chat.Note;
        }

        /// <summary>
        /// Reads the chat's attachments into l_Attachments (the Attachments page calls it after an upload)
        /// </summary>
        public async void GetAttachments(int coffeeChatId)
        {
            // The id comes from the caller, not from i_CoffeeChatId.
            var (success, attachments) = await Api.CallApiAsync<List<CoffeeChatAttachment>>($"/v1/coffeechat/{coffeeChatId}/attachments", RequestMethod.GET);

            // On failure the list and the button text stay as they were, and no message is shown.
            if (!success)
                return;

            // A null body becomes an empty list, so the button reads "Attachments (0)" instead of
            // failing on Count.
            l_Attachments = attachments ?? new List<CoffeeChatAttachment>();
            btn_Attachments.Text = "Attachments (" + l_Attachments.Count + ")";
        }
    }
}
