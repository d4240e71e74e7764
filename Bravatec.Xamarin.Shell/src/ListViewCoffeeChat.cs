/*
 * A list row bound to a CoffeeChat.CoffeeChatDisplay. It uses three columns: an 8-unit colour
 * strip spanning all three rows, the topic and status on the top row, and the start time and
 * attendees below, each spanning the two right columns. The text is bound, but the strip colour
 * and the context actions are set in code in OnBindingContextChanged, which runs again whenever
 * the cell gets a new item.
 */
using Bravatec.Core.Models.Api.CoffeeChat;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// A row of the CoffeeChat page's list (a CoffeeChat.CoffeeChatDisplay): topic, start, who and status;
    /// its context actions accept, complete and archive/reactivate the chat
    /// </summary>
    public class ListViewCoffeeChat : ViewCell
    {
        readonly BoxView bv_TopicColour;

        public ListViewCoffeeChat()
        {
            var grid = new Grid
            {
                BackgroundColor = Color.White,
                Margin = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(0, 5, 10, 5),
                ColumnSpacing = 10,
                RowSpacing = 2,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(8, GridUnitType.Absolute) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }
                }
            };

            bv_TopicColour = new BoxView { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
            // Grid.Add takes left, right, top and bottom, so the strip fills column 0 across rows
            // 0 to 2.
            grid.Children.Add(bv_TopicColour, 0, 1, 0, 3);

            var lbl_Topic = new Label { FontAttributes = FontAttributes.Bold, FontSize = 14, TextColor = Color.FromHex("152835"), LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1 };
            lbl_Topic.SetBinding(Label.TextProperty, nameof(CoffeeChat.CoffeeChatDisplay.Topic));
            grid.Children.Add(lbl_Topic, 1, 0);

            var lbl_Status = new Label { FontSize = 12, TextColor = Color.Gray, HorizontalOptions = LayoutOptions.End };
            lbl_Status.SetBinding(Label.TextProperty, nameof(CoffeeChat.CoffeeChatDisplay.DisplayStatus));
            grid.Children.Add(lbl_Status, 2, 0);

            var lbl_StartTime = new Label { FontSize = 12, TextColor = Color.Gray };
            lbl_StartTime.SetBinding(Label.TextProperty, nameof(CoffeeChat.CoffeeChatDisplay.DisplayStartTime));
            // Spans columns 1 and 2 so the time can run under the status.
            grid.Children.Add(lbl_StartTime, 1, 3, 1, 2);

            var lbl_Attendees = new Label { FontSize = 12, TextColor = Color.Gray, LineBreakMode = LineBreakMode.TailTruncation, MaxLines = 1 };
            lbl_Attendees.SetBinding(Label.TextProperty, nameof(CoffeeChat.CoffeeChatDisplay.DisplayAttendees));
            grid.Children.Add(lbl_Attendees, 1, 3, 2, 3);

            View = grid;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The actions are cleared first so a reused cell does not keep the previous chat's
            // actions.
            ContextActions.Clear();

            var display = BindingContext as CoffeeChat.CoffeeChatDisplay;

            // For null or another item type the cell gets no actions and the strip keeps its last
            // colour.
            if (display == null)
                return;

            // A blank TopicColour gives the grey strip.
            bv_TopicColour.BackgroundColor = string.IsNullOrWhiteSpace(display.TopicColour) ? Color.FromHex("CCCCCC") : Color.FromHex(display.TopicColour);

            // Accept is offered only for someone else's chat that is still Waiting and has an
            // AcceptChat callback.
            if (!display.IsYours && display.Status == CoffeeChatStatus.Waiting && display.AcceptChat != null)
                ContextActions.Add(new MenuItem { Text = "Accept", Command = new Command(() => display.AcceptChat()) });

            if (display.ToBeCompleted)
                ContextActions.Add(new MenuItem { Text = "Complete", Command = display.MarkCompleteItem });

            // Archive is always added; its text and destructive look come from the item.
            ContextActions.Add(new MenuItem { Text = display.ArchiveText, IsDestructive = display.Archiveable, Command = display.ArchiveItem });
        }
    }
}
