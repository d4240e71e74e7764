/*
 * Shows a completion screen after a survey and offers a way back to the menu, either by its button
 * or, once allowed, by the hardware back key. Each time the page appears, it resets a flag and
 * asks the data layer for the survey's reassign setting. If that setting is on, it inserts a new
 * survey assignment for the current user. The flag that enables the back key is raised only when
 * the lookup, or the insert, reports back through its callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using Bravatec.Xamarin.Shell;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    public class SurveyComplete : MenuContainerPage
    {
        DataManager DataManager;
        int i_SurveyId;
        /// <summary>
        /// Gates the hardware back key. It starts false and is reset on every appearance, so the
        /// key stays inert until a callback in OnAppearing sets it.
        /// </summary>
        bool b_ReAssign = false;

        public SurveyComplete(DataManager dataManager, int SurveyId) : base(false)
        {
            DataManager = dataManager;
            i_SurveyId = SurveyId;
            // With the back button hidden, the only ways off the page are the menu button and the
            // gated hardware key.
            NavigationPage.SetHasBackButton(this, false);
            NavigationPage.SetHasNavigationBar(this, DataManager.Options.ShowNavBarMenu);
            if (DataManager.Options.BackgroundImage != null)
            {
                this.BackgroundImage = DataManager.Options.BackgroundImage;
            }
            Grid g_Main = new Grid();
            g_Main.Padding = 10;
            g_Main.BackgroundColor = Color.White;
            g_Main.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            g_Main.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
            Label l_Complete = new Label() { Text = "Survey complete!", TextColor = DataManager.Options.DarkText, HorizontalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.CenterAndExpand };
            // Height is 40 on iOS and 46 on every other platform.
            Button b_Back = new Button() { Text = "Back to Menu", HeightRequest = (Device.OS == TargetPlatform.iOS) ? 40 : 46, FontFamily = DataManager.Options.TextFamily, FontSize = DataManager.Options.SecondaryTextSize, BackgroundColor = DataManager.Options.MainButtonBackground, TextColor = Color.White, BorderRadius = 0, BorderWidth = 2, BorderColor = Color.Transparent };
            b_Back.Clicked += (sender, e) =>
            {
                GoBack();
            };
            g_Main.Children.Add(l_Complete, 0, 0);
            g_Main.Children.Add(b_Back, 0, 1);
            Content = g_Main;
        }
        /// <summary>
        /// Returning true in both branches suppresses the default back navigation. When the flag is
        /// set, the page navigates itself through GoBack instead, so it lands at the menu rather
        /// than the page below it.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (!b_ReAssign)
            {
                return true;
            }
            GoBack();
            return true;
        }

        /// <summary>
        /// Declared async void because it is called from an event handler and the back override, so
        /// exceptions from the pop do not reach callers. Off Windows it pops to the navigation
        /// root. On Windows it replaces the whole main page with a new navigation page around the
        /// shared menu instance, dropping the existing stack.
        /// </summary>
        public async void GoBack()
        {
            if (Device.OS != TargetPlatform.Windows)
            {
                await Navigation.PopToRootAsync();
            }
            else
            {
                Application.Current.MainPage = new NavigationPage(Forms.Menu.Menu.Instance);
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Reset
            b_ReAssign = false;
            // Should it be reassigned
            DataManager.DataAccess.CallProcedure(
                DataManager.SessionId,
                "Get_Generic_Configuration",
                new List<Param>()
                {
                    new Param("Id", null),
                    new Param("Generic_Configuration_Table_Id", 75),
                    new Param("Generic_Configuration_Key_Id", 675),
                    new Param("Parent_Id", i_SurveyId)
                },
                (ar) =>
                {
                    // A configuration row whose Value is exactly "1" turns reassignment on. With
                    // no such row, or no rows at all, the user may leave straight away.
                    if (DataManager.DataAccess.GetList<Generic_Configuration>(ar, true).Count(c => c.Value == "1") > 0)
                    {
                        // Reassign it
                        DataManager.DataAccess.CallProcedure(
                            DataManager.SessionId,
                            "Insert_Generic_SurveyAssign",
                            new List<Param>()
                            {
                                new Param("SurveyId", i_SurveyId),
                                new Param("MultiUserId", DataManager.MultiUser.MultiUserId),
                                new Param("Active", true),
                                new Param("CreateId", DataManager.MultiUser.MultiUserId)
                            },
                            (ar2) =>
                            {
                                // The reassign has gone through
                                if (DataManager.DataAccess.GetList<IdObj>(ar2, true).Count > 0)
                                {
                                    // If the insert returns no ids, the flag stays false and the
                                    // hardware back key stays blocked, though the on-screen button
                                    // still works.
                                    b_ReAssign = true;
                                }
                            });
                    }
                    else
                    {
                        // No need to reassign
                        b_ReAssign = true;
                    }
                });
        }
    }
}
