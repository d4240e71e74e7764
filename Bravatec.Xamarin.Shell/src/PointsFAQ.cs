/*
 * Two static text pages for the points feature, one of questions and answers and one of terms.
 * Each page puts a vertical stack of FontLabels, spaced 25 apart, inside a padded single-cell grid
 * on a white background. Both pages take their font from options.PointsPageFontFamily.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Questions and answers about Miles, shown as alternating heading and body labels in a fixed
    /// order.
    /// </summary>
    public class PointsFAQ : MenuContainerPage
    {
        DataManager dataManager;
        Options Options;

        public PointsFAQ(DataManager dm, Options options)
            : base(false)
        {
            dataManager = dm;
            Options = options;

            BackgroundColor = Color.White;

            Title = "FAQs";

            // The padding keeps the text 20 units from each edge, and the single star row and
            // column give the stack all the remaining space.
            Grid g_main = new Grid() { Padding = 20 };
            g_main.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g_main.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            // The stack fills the grid's only cell, and the labels appear in the order they are
            // added below.
            StackLayout stack_main = new StackLayout() { Orientation = StackOrientation.Vertical, Spacing = 25f };

            // Every label is black and uses options.PointsPageFontFamily, so the font for these
            // pages is set in one place through Options.
            Label l_FAQ = new FontLabel() { Text = "Frequently Asked Questions", TextColor = Color.Black, FontFamily = options.PointsPageFontFamily };

            Label l_Miles = new FontLabel() { TextColor = Color.Black, FontFamily = options.PointsPageFontFamily, Text = "What are Miles?" };
            Label l_Miles_Bod = new FontLabel() { TextColor = Color.Black, FontFamily = options.PointsPageFontFamily, Text = "Miles are \'points\' you can collect via unlocking achievements or by being gifted from other employees. " };

            Label l_Miles_Function = new FontLabel() { TextColor = Color.Black, FontFamily = options.PointsPageFontFamily, Text = "How do I use my Miles?" };
            Label l_Miles_Function_Bod = new FontLabel() { TextColor = Color.Black, FontFamily = options.PointsPageFontFamily, Text = "You can click into the prizes section to see what you can get with your Miles. Each prize can only be collected once per staff." };

            // The order here sets the order on screen: the title, then each question followed by
            // its answer.
            stack_main.Children.Add(l_FAQ);
            stack_main.Children.Add(l_Miles);
            stack_main.Children.Add(l_Miles_Bod);
            stack_main.Children.Add(l_Miles_Function);
            stack_main.Children.Add(l_Miles_Function_Bod);

            g_main.Children.Add(stack_main, 0, 0);
            Content = g_main;
        }
    }

    /// <summary>
    /// Terms page built the same way as PointsFAQ, with a title and two lines of terms.
    /// </summary>
    public class PointsTCs : MenuContainerPage
    {
        DataManager dataManager;
        Options Options;

        public PointsTCs(DataManager dm, Options options)
            : base(false)
        {
            dataManager = dm;
            Options = options;

            BackgroundColor = Color.White;

            Title = "T&Cs";

            // Same layout as the FAQ page: padding of 20 and a single star-sized cell holding the
            // stack.
            Grid g_main = new Grid() { Padding = 20 };
            g_main.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g_main.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

            StackLayout stack_main = new StackLayout() { Orientation = StackOrientation.Vertical, Spacing = 25f };

            Label l_FAQ = new FontLabel() { TextColor = Color.Black, FontFamily = options.PointsPageFontFamily, Text = "Terms & Conditions" };

            Label l_TC1 = new FontLabel() { TextColor = Color.Black, FontFamily = options.PointsPageFontFamily, Text = "All prizes can only be claimed once" };
            Label l_TC2 = new FontLabel() { TextColor = Color.Black, FontFamily = options.PointsPageFontFamily, Text = "Harbourview Hospitality reserves the right to remove/cancel or change the value of the Miles at any point." };

            // The title comes first, then the terms in the order they are added.
            stack_main.Children.Add(l_FAQ);
            stack_main.Children.Add(l_TC1);
            stack_main.Children.Add(l_TC2);

            g_main.Children.Add(stack_main, 0, 0);
            Content = g_main;
        }
    }

}
