/*
 * Builds one list row for a team-member list, laying out a rank label, profile photo, name and
 * position, a points badge, a toggle switch and a bottom separator in a five-column, two-row grid.
 * Every visible value comes from bindings to a TeamMembers object that serves as the cell's
 * BindingContext. When the switch is flipped, the handler writes the new state back to that object
 * and enables its ConfirmSelection button.
 */
using Bravatec.Xamarin.Forms;
using FFImageLoading.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bravatec.Xamarin.Shell
{
    public class ListViewTeamMembers : ViewCell
    {
        /// <summary>
        /// The cell can only be built once Application.Current.MainPage is set, because this
        /// initializer reads its Width when the cell is constructed.
        /// </summary>
        private double screenWidth = global::Xamarin.Forms.Application.Current.MainPage.Width;
        public ListViewTeamMembers()
        {
            // Columns: 0 is the rank slot, whose width is later bound to RankWidth, so the literal
            // 0 here is only a starting value. 1 is the 40-unit photo, 2 takes the remaining width
            // for name and position, and 3 and 4 size to the points badge and the switch. Rows are
            // 40 and 20 units high.
            var grid_row = new Grid
            {
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0),
                RowSpacing = 0,
                ColumnSpacing = 0,
                BackgroundColor = Color.White,
                Opacity = 0.9,
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width=new GridLength (0, GridUnitType.Absolute) },
                    new ColumnDefinition {Width=new GridLength (40, GridUnitType.Absolute) },
                    new ColumnDefinition {Width=new GridLength (1, GridUnitType.Star) },
                    new ColumnDefinition {Width=new GridLength (1, GridUnitType.Auto) },
                    new ColumnDefinition {Width=new GridLength (1, GridUnitType.Auto) },
                },
                RowDefinitions =
                {
                    new RowDefinition {Height=new GridLength (40, GridUnitType.Absolute) },
                    new RowDefinition {Height=new GridLength (20, GridUnitType.Absolute) },
                }
            };


            // Starts hidden; the ShowRank binding decides whether the RankingOrder text appears.
            Label lbl_order = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 22,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex("152835"),
                IsVisible = false
                
                
            };
            Image img_StaffProfilePhoto_ImageProfile = new Image
            {
                HeightRequest = 28,
                WidthRequest = 28,
                Aspect = Aspect.AspectFit,
                Margin = new Thickness(5, 0)
        };

            // Despite its name, this label shows FullName in the upper row of column 2, with its
            // font size taken from NameSize.
            Label rg_lbl_points = new Label
            {
              
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                TextColor = Color.FromHex("152835"),
                LineBreakMode = LineBreakMode.WordWrap,
                Margin = new Thickness(5,0),
            };
            rg_lbl_points.SetBinding(Label.FontFamilyProperty, "NormalFont");

            // Sits below the name in row 1 and shows UserPosition.
            Label rg_lbl_achievements = new Label
            {
                VerticalOptions = LayoutOptions.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = 12,
                TextColor = Color.FromHex("152835"),
                Margin = new Thickness(5, 0)
            };
            
            var label_Title = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                FontSize = 16,
                TextColor = Color.FromHex("152835"),
                Padding = new Thickness(0),
                Margin = new Thickness(0),
            };
            label_Title.SetBinding(Label.FontFamilyProperty, "NormalFont");
            // Rounded light frame that wraps the UserPoints text as a badge. It is placed inside
            // its own grid so it can span both rows of column 3.
            var rg_frame_title = new Frame
            {
                CornerRadius = 20,
                BackgroundColor = Color.FromHex("F8F8F8"),
                Content = label_Title,
                Margin = new Thickness(15),
                HasShadow = false,
            };
            
            Grid rg_grid_title = new Grid
            {
                Children = { rg_frame_title },
            };
            Switch tmSwitch = new Switch
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center
            };

            // The five-argument Add takes left, right, top and bottom as exclusive end indexes.
            // For example, 0, 1, 0, 2 puts the rank label in column 0 across rows 0 and 1.
            grid_row.Children.Add(lbl_order, 0, 1, 0, 2);
            grid_row.Children.Add(img_StaffProfilePhoto_ImageProfile, 1, 2, 0, 2);
            // The three-argument overload puts the view in a single cell, here column 2, row 0.
            grid_row.Children.Add(rg_lbl_points, 2, 0);
            grid_row.Children.Add(rg_lbl_achievements, 2, 1);
            grid_row.Children.Add(rg_grid_title, 3, 4, 0, 2);
            grid_row.Children.Add(tmSwitch, 4, 5, 0, 2);
            // A one-unit line spanning all five columns in row 1. It is aligned to the end of that
            // row, so it draws along the bottom of the cell.
            grid_row.Children.Add(new BoxView
            {
                HeightRequest = 1,
                BackgroundColor = Color.FromHex("CECECE"),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Fill
            }, 0, 5, 1, 2);



            //set bindings
            img_StaffProfilePhoto_ImageProfile.SetBinding(Image.SourceProperty, new Binding("ProfilePic"));
            rg_lbl_points.SetBinding(Label.TextProperty, new Binding("FullName"));
            rg_lbl_achievements.SetBinding(Label.TextProperty, new Binding("UserPosition"));
            label_Title.SetBinding(Label.TextProperty, new Binding("UserPoints"));
            // The switch is shown only when StaffList is true, can be used only when
            // StaffListEnabled is true, and its on/off state follows TeamMember.
            tmSwitch.SetBinding(VisualElement.IsVisibleProperty, new Binding("StaffList"));
            tmSwitch.SetBinding(VisualElement.IsEnabledProperty, new Binding("StaffListEnabled"));
            tmSwitch.SetBinding(Switch.IsToggledProperty, new Binding("TeamMember"));
            // Both the switch and the whole row carry the member's MultiUserId in ClassId, so
            // handlers can tell which member a view belongs to.
            tmSwitch.SetBinding(Element.ClassIdProperty, new Binding("MultiUserId"));
            grid_row.SetBinding(Element.ClassIdProperty, new Binding("MultiUserId"));
            grid_row.ColumnDefinitions[0].SetBinding(ColumnDefinition.WidthProperty, new Binding("RankWidth"));
            lbl_order.SetBinding(VisualElement.IsVisibleProperty, new Binding("ShowRank"));
            lbl_order.SetBinding(Label.TextProperty, new Binding("RankingOrder"));
            rg_lbl_points.SetBinding(Label.FontSizeProperty, new Binding("NameSize"));
            

            // Stops without changes if the cell has no TeamMembers context. Otherwise it enables
            // the model's confirm button, when one is attached, and copies the new switch value
            // into TeamMember.
            tmSwitch.Toggled += (sender, e) =>
            {
                Switch s = (Switch)sender;
                var vm = this.BindingContext as TeamMembers;

                if (vm == null)
                {
                    return;
                }

                if(vm.ConfirmSelection != null)
                {
                    vm.ConfirmSelection.IsEnabled = true;
                }
                vm.TeamMember = e.Value;

                
            };

            // The grid becomes the cell's content; nothing is shown until this assignment.
            View = grid_row;
        }
    }
}
