/*
 * Collects a typed reason why the user is cancelling or not attending an event, and submits it to
 * the server. The constructor builds a three-row grid holding a prompt, an editor that grows with
 * its text, and a submit button. Tapping the button checks that some text was entered and stores
 * it. It then calls the "NotAttendingEvent" procedure using the current multi-user id and the
 * parent page's event course id. When that call completes, the user sees a confirmation, and the
 * navigation stack is popped back to its root page.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class EventCancel : MenuContainerPage
    {
        DataManager DataManager;
        Events_View ev;
        /// <summary>
        /// Holds the last submitted reason. It starts empty and is internal, so other code in the
        /// assembly can read it after submission.
        /// </summary>
        internal string s_reason;
        private EditorAutoHeight e_reason;
        public EventCancel(DataManager dataManager, Events_View parentpage, int i_CancelType) : base(false)
        {
            this.DataManager = dataManager;
            ev = parentpage;
            s_reason = "";

            // The configured background image is applied only when one is set; otherwise the page
            // keeps its default background.
            if (this.DataManager.Options.BackgroundImage != null)
            {
                BackgroundImageSource = ((string)this.DataManager.Options.BackgroundImage);

            }

            // Whether the back button and the navigation bar appear is decided by the app options,
            // not by this page.
            NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
            NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

            // Rows: a fixed 70-unit row for the prompt, a star row so the editor fills the
            // remaining height, and an auto row sized to the button.
            Grid containerGrid = new Grid
            {
                Padding = (Thickness)5
            };
            containerGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(70, GridUnitType.Absolute)
            });
            containerGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });
            containerGrid.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Auto)
            });

            Label label = new Label();
            // Cancel type 1 asks about cancelling a booking, using the configured event label.
            // Every other value uses the generic not-attending wording.
            if (i_CancelType == 1)
            {
                label.Text = "Please provide a reason for you cancelling your " + dataManager.Options.EventLabelText + " booking.";
            }
            else
            {
                label.Text = "Please provide the reason you will not be attending:";
            }
            // Container frame to hold label
            Frame frame = new Frame
            {
                HasShadow = false,
                Content = label,
                Padding = new Thickness(5, 20, 5, 5)
            };

            // add label frame to grid
            containerGrid.Children.Add(frame, 0, 0);

            e_reason = new EditorAutoHeight
            {
                FontSize = 16,
                BackgroundColor = this.DataManager.Options.iOSEditorBackground,
                Keyboard = Keyboard.Create(KeyboardFlags.CapitalizeSentence)
            };

            containerGrid.Children.Add(e_reason, 0, 1);

            BackgroundButton btn_SubmitCancelEvent = new BackgroundButton
            {
                FontFamily = this.DataManager.Options.TextFamily,
                FontSize = this.DataManager.Options.LargeTextSize,
                BackgroundColor = this.DataManager.Options.MainButtonBackground,
                TextColor = this.DataManager.Options.MainButtonText,
                BorderRadius = this.DataManager.Options.MainButtonBorders,
                Text = "Submit Reason"
            };
            btn_SubmitCancelEvent.Clicked += btn_SubmitCancelEvent_Clicked;

            containerGrid.Children.Add(btn_SubmitCancelEvent, 0, 2);

            Content = containerGrid;
        }

        private void btn_SubmitCancelEvent_Clicked(object sender, System.EventArgs e)
        {
            // Both null and empty text are rejected with an alert. Text made only of spaces passes
            // this check.
            if (e_reason?.Text == null || e_reason.Text == "")
            {
                DisplayAlert("No reason given", "Please give a reason for cancelling", "OK");
                return;
            }
            s_reason = e_reason.Text;
          
                //Send not attending
                DataManager.DataAccess.CallProcedure(DataManager.SessionId, "NotAttendingEvent",
                new System.Collections.Generic.List<Param>{
                        new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                        new Param("EventCourseId", ev.EventCourseId),
                        new Param("Reason", s_reason)
                        },
                        NotAttendingEventCompleted);
        }
        /// <summary>
        /// The result is not inspected here, so the confirmation is shown whenever the callback
        /// runs. Both the alert and the navigation touch the UI, so they are queued on the main
        /// thread. The pop waits until the user dismisses the alert.
        /// </summary>
        private void NotAttendingEventCompleted(System.IAsyncResult result)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlert("Notice", "You have successfully submitted a reason for cancelling your " + DataManager.Options.EventLabelText + " booking", "OK");
                await Navigation.PopToRootAsync();
            });
        }
            
    }
}
