/*
 * Builds the appraisal screen inside g_Main's row 1: a four-row grid `g` holds a header label, a
 * horizontal section scroller, a vertical question scroller that takes the remaining height, and a
 * footer with the Save button. A loading spinner goes into the same g_Main cell. The role and edit
 * flags (employee, manager, line manager) decide whether Submit and Complete sit in an extra
 * footer row 4, and whether they share it or one spans it. Every widget is stored in class fields
 * that other partial-class methods use. A 45-second autosave timer and the click and tap handlers
 * are wired last.
 */
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Plugin.Permissions.Abstractions;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Bravatec.Xamarin.Shell
{
    public partial class AppraisalsContent : MenuContainerPage
    {
        private void LoadAppraisalPage(Grid g_Main, DataManager dataManager, AppraisalAssignView aav)
        {

            // Rows are 0 header, 1 sections, 2 questions and 3 Save bar, all sized to content
            // except row 2, which takes whatever height is left; row 4 is added further down only
            // when a Submit/Complete footer is placed.
            g = new Grid { RowSpacing = 0 };
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            // A white background for row 1, so the section scroller added below draws on white.
            g.Children.Add(new BoxView { BackgroundColor = Color.White }, 0, 1);

            var l_Header = new Label { Text = aav.Title, FontSize = 14, TextColor = DataManager.Options.LightText, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.WordWrap, FontAttributes = FontAttributes.None };
            // Added with no row or column, so it lands in row 0, column 0.
            g.Children.Add(new Grid { VerticalOptions = LayoutOptions.Start, HorizontalOptions = LayoutOptions.Fill, BackgroundColor = DataManager.Options.ButtonBackground, Padding = 7, RowSpacing = 0, ColumnSpacing = 10, ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) } }, Children = { l_Header } });

            sl_AppraisalSections = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };
            sv_AppraialsScroller = new ScrollView { HorizontalOptions = LayoutOptions.Center, Padding = new Thickness(0, 0, 0, 0), Orientation = ScrollOrientation.Horizontal };

            ai_Loading = new ActivityIndicator { Color = DataManager.Options.ActivityIndicatorColor, IsVisible = true, IsRunning = true, WidthRequest = 30, HeightRequest = 30, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            // This shares g_Main's row 1 with `g`, which is added at the end of this method and
            // therefore sits above the spinner in child order.
            g_Main.Children.Add(ai_Loading, 0, 1);

            var l_AppraialSections = new Grid();
            sl_AppraisalSections.Children.Add(l_AppraialSections);
            // The section scroller goes into row 1, on top of the white BoxView.
            g.Children.Add(sv_AppraialsScroller, 0, 1);

            //Stack & scroller for questions
            sl_AppraisalQuestions = new StackLayoutExtended { Orientation = StackOrientation.Vertical, Spacing = 3 };
            sv_AppQuestionsScroller = new AppraisalScroller { VerticalOptions = LayoutOptions.Fill, HorizontalOptions = LayoutOptions.Fill, Padding = new Thickness(0, 0, 0, 2), Orientation = ScrollOrientation.Vertical };

            sv_AppQuestionsScroller.Scrolled += (sender, e) =>
            {
            };

            // Row 2 is the star row, so the questions scroller fills the height left after the
            // auto-sized rows.
            g.Children.Add(sv_AppQuestionsScroller, 0, 2);

            //Footer
            g.Children.Add(new BoxView { HeightRequest = 40, BackgroundColor = DataManager.Options.LightGrey }, 0, 3);
            // This holds only the Save button and is placed in row 3 over the 40-high grey band.
            var bf_Footer = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(0, 2, 0, 2) };

            // Two equal columns: Submit goes left and Complete goes right, or a single button
            // spans both (column 0 to 2).
            var g_Footer = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(0, 0, 0, 0), ColumnSpacing = 1, BackgroundColor = Color.White, ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                }
            };

            // Hidden by default and given no text here; on Android the font is 2 points smaller
            // than PrimaryTextSize.
            btn_Submit = new Button { IsVisible = false, FontSize = Device.RuntimePlatform == Device.Android ? DataManager.Options.PrimaryTextSize - 2 : DataManager.Options.PrimaryTextSize, HeightRequest = 40, FontFamily = DataManager.Options.TextFamily, BackgroundColor = DataManager.Options.ButtonBackground, TextColor = DataManager.Options.ButtonText, FontAttributes = FontAttributes.Bold, CornerRadius = 0 };

            btn_Complete = new Button
            {
                Text = "Complete Appraisal",
                IsVisible = false,
                FontSize = Device.RuntimePlatform == Device.Android ? DataManager.Options.PrimaryTextSize - 2 : DataManager.Options.PrimaryTextSize,
                HeightRequest = 40,
                FontFamily = DataManager.Options.TextFamily,
                BackgroundColor = DataManager.Options.ButtonBackground,
                TextColor = DataManager.Options.ButtonText,
                FontAttributes = FontAttributes.Bold,
                CornerRadius = 0
            };

            /*
             * Unfortunately on Android we have space restrictions for the buttons at the bottom
             * of the appraisal screen, therefore we rename the button to complete appraisal to
             * simply complete.
             */
            if (Device.RuntimePlatform == Device.Android || b_MFGUser)
            {
                btn_Complete.Text = "Complete";
            }

            // For these four AppraisalId values, both buttons are disabled whatever the user's
            // role; they are still placed by the branches below.
            if (new int[] { 458, 468, 1012, 1013 }.Contains(aav.AppraisalId))
            {
                btn_Submit.IsEnabled = false;
                btn_Complete.IsEnabled = false;
            }

            // Employee editing shows Submit alone across both columns; its IsVisible is not
            // changed in this branch.
            if (b_UserEmployee && b_EmployeeEdit)
            {
                g_Footer.Children.Add(btn_Submit, 0, 2, 0, 1);
                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                g.Children.Add(g_Footer, 0, 4);
            }


            if (b_UserManager && b_ManagerEdit && !b_UserManagerOnly)
            {
                // Submit is paired with Complete only if the user is not b_TGIManagerOnly, no
                // entry in l_SectionsToEnableSubmit has a null Key, and the sign-off Link_Id is
                // not 1389; when gl_SignOffProcess is null, the comparison is null != 1389, which
                // is true.
                if (!b_TGIManagerOnly && l_SectionsToEnableSubmit.Count(x => x.Key == null) == 0 && gl_SignOffProcess?.Link_Id != 1389)
                {
                    // With no position given, Submit goes to column 0, row 0.
                    g_Footer.Children.Add(btn_Submit);

                    g_Footer.Children.Add(btn_Complete, 1, 0);
                }
                else
                    g_Footer.Children.Add(btn_Complete, 0, 2, 0, 1);

                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                g.Children.Add(g_Footer, 0, 4);
            }

            // This is the only branch that sets both buttons to visible.
            if (b_UserLineManager && b_LineManagerEdit)
            {
                g_Footer.Children.Add(btn_Submit);

                g_Footer.Children.Add(btn_Complete, 1, 0);

                btn_Submit.IsVisible = true;
                btn_Complete.IsVisible = true;

                g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                g.Children.Add(g_Footer, 0, 4);
            }

            // Save starts disabled, so something outside this method has to enable it before it
            // can be clicked.
            btn_Save = new Button { IsEnabled = false, FontSize = DataManager.Options.PrimaryTextSize, HeightRequest = 40, FontFamily = DataManager.Options.TextFamily, Text = "Save", BackgroundColor = DataManager.Options.ButtonBackground, TextColor = DataManager.Options.ButtonText, FontAttributes = FontAttributes.Bold, BorderRadius = 0 };
            btn_Save.Clicked += Btn_Save_Clicked;
            bf_Footer.Children.Add(btn_Save);

            // Same row as the grey BoxView, so the Save button sits on that band.
            g.Children.Add(bf_Footer, 0, 3);

            g_Main.Children.Add(g, 0, 1);

            if (s_AppraisalStatus != "Complete")
            {
                if (b_EmployeeEdit || b_ManagerEdit)
                {
                    // Device.StartTimer calls AutoSaveCurrentSection every 45 seconds for as long
                    // as the callback returns true; edit rights for a line manager alone do not
                    // start it.
                    Device.StartTimer(TimeSpan.FromSeconds(45), AutoSaveCurrentSection);
                }
            }

            // The lambda captures dataManager and aav so the submit handler receives them.
            btn_Submit.Clicked += (sender, e) => Btn_Submit_Clicked(sender, e, dataManager, aav);
            btn_Complete.Clicked += Btn_Complete_Clicked;
            // tap_DescriptionAndroid and tap_PastDocuments are not created in this method, so they
            // must already be assigned before it runs.
            tap_DescriptionAndroid.Tapped += tap_DescriptionAndroid_Tapped;
            tap_PastDocuments.Tapped += Tap_PastDocuments_Tapped;
        }
    }
}
