/*
 * Builds a page where the user types the title of a new objective for one appraisal question and
 * saves it. The Save button sends the title, the question's parameters and the assignment's ids to
 * the "InsertUpdateAppraisalObjective" procedure through DataManager.DataAccess. The result comes
 * back to SaveAppraisalObjectiveCompleted. When that result holds exactly one id, the callback
 * creates a matching local objective in the parent AppraisalsContent's list, redraws that
 * section's questions and shows a success alert. The question, assignment, parent and editor are
 * kept in fields so the callback can reach them after the constructor has returned.
 */
using System;
using System.Runtime.CompilerServices;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using Bravatec.Xamarin.Forms;
using System.Collections.Generic;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading;

namespace Bravatec.Xamarin.Shell
{
    public class AppraisalObjectiveNew : MenuContainerPage
    {
        #region members
        private DataManager DataManager;
        /// <summary>
        /// The assignment being worked on; its AppraisalAssignId and EmployeeMultiUserId are
        /// stamped on the local copy of the new objective.
        /// </summary>
        Bravatec.Xamarin.Forms.AppraisalAssignView aav;
        /// <summary>
        /// The question the objective belongs to. It supplies the heading text, the ObjectiveType
        /// value and the section id passed to the redraw after a save.
        /// </summary>
        Bravatec.Xamarin.Forms.AppraisalQuestions aq_Question;
        /// <summary>
        /// Owner of the locally stored objective list and of the question redraw that the save
        /// callback updates.
        /// </summary>
        AppraisalsContent ac_Parent;
        /// <summary>
        /// Kept as a field because its Text is read twice: once when the procedure is called and
        /// again when the local copy is built in the callback.
        /// </summary>
        Editor ed_NewObjective;
        #endregion

        #region Page
        public AppraisalObjectiveNew(DataManager dataManager, AppraisalAssignView aa_View, AppraisalQuestions app_q, AppraisalsContent ac)
            : base(false)
        {
            {
                // The constructor arguments are copied into fields before any UI is built, because
                // the save callback only has these fields to work with.
                ac_Parent = ac;
                this.DataManager = dataManager;
                aav = aa_View;
                aq_Question = app_q;
                Title = "Add New Objective";
                BackgroundColor = this.DataManager.Options.PageBackground;
                if (this.DataManager.Options.BackgroundImage != null)
                {
                    this.BackgroundImage = this.DataManager.Options.BackgroundImage;
                }

                // Hide nav bar and back button if required
                NavigationPage.SetHasBackButton(this, this.DataManager.Options.ShowNavbarButtons);
                NavigationPage.SetHasNavigationBar(this, this.DataManager.Options.ShowNavBarMenu);

                var parentGrid = new Grid { BackgroundColor = this.DataManager.Options.PageBackground };
                var mainGrid = new Grid() { Padding = new Thickness(5, 10, 5, 10) };
                // Three rows: the question heading and the button size to their content, and the
                // editor takes all the remaining height between them.
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                mainGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

                var lbl_Question = new Label { Text = aq_Question.Title, TextColor = this.DataManager.Options.DarkText, FontSize = 15, HorizontalOptions = LayoutOptions.Center, VerticalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
                // Collect new values
                ed_NewObjective = new Editor { Text = "Add Title here...", FontAttributes = FontAttributes.Italic, TextColor = this.DataManager.Options.DarkText, HorizontalOptions = LayoutOptions.FillAndExpand, BackgroundColor = DataManager.Options.SearchBar };
                // "Add Title here..." is placeholder text kept in Text itself. The first focus
                // clears it only while it still matches exactly, so text the user typed survives
                // later focus events. The italic placeholder style is dropped on every focus.
                ed_NewObjective.Focused += (object sender, FocusEventArgs e) =>
                    {
                        if (ed_NewObjective.Text == "Add Title here...")
                        {
                            ed_NewObjective.Text = "";
                        }

                        ed_NewObjective.FontAttributes = FontAttributes.None;
                    };

                // Save Button
                var btn_SaveObjective = new Button { Text = "Save Objective", HeightRequest = 40, FontSize = DataManager.Options.PrimaryTextSize, FontFamily = DataManager.Options.TextFamily, BackgroundColor = DataManager.Options.ButtonBackground, TextColor = DataManager.Options.ButtonText, FontAttributes = FontAttributes.Bold, BorderRadius = 0, HorizontalOptions = LayoutOptions.FillAndExpand };
                btn_SaveObjective.Clicked += (object sender, EventArgs e) =>
                    {
                        // Disabled at once so a second tap cannot send another insert while the
                        // first call is still in flight.
                        btn_SaveObjective.IsEnabled = false;
                        // Create new Objective on the Application
                        this.DataManager.DataAccess.CallProcedure(this.DataManager.SessionId, "InsertUpdateAppraisalObjective", new List<Param> { new Param("AmendId", this.DataManager.MultiUser.MultiUserId), // Save the logged in user as the one that edited this row
                    new Param("AppraisalObjectiveId", 0), // 0 tells the procedure to create a new entry and give it the next available ID
                    new Param("MultiUserId", aa_View.EmployeeMultiUserId),
                    new Param("CreatedOnAppraisalAssignId", aa_View.AppraisalAssignId),

                    new Param("ObjectiveTitle", ed_NewObjective.Text),
                    new Param("ObjectiveDescription", ""),
                    new Param("ObjectiveType", app_q.QuestionParameters),
                    new Param("ActionsPast", ""),
                    new Param("ActionsFuture", ""),
                    new Param("Measure", ""),
                    new Param("SupportRequired", ""),
                    new Param("EmployeeRating", null),
                    new Param("ManagerRating", null),
                    new Param("Status", null),
                    new Param("CompleteDate", null),
                    new Param("EmployeeComments", null),
                    new Param("ManagerComments", null),
                    new Param("CompletionType", null),
                    new Param("TargetCompletionDate", null),
                    new Param("ActualCompletionDate", null),
                    new Param("Active", 1) }, SaveAppraisalObjectiveCompleted);

                    };
                // Added without a row or column, so the heading goes into row 0, column 0.
                mainGrid.Children.Add(lbl_Question);
                mainGrid.Children.Add(ed_NewObjective, 0, 1);
                mainGrid.Children.Add(btn_SaveObjective, 0, 2);
                parentGrid.Children.Add(mainGrid);
                Content = parentGrid;
            }
        }

        /// <summary>
        /// Completion callback for the insert call. It asks DataAccess for a list of IdObj from the
        /// async result. Only a list of exactly one entry is taken as the new objective's id. Any
        /// other count adds nothing locally and shows no alert.
        /// </summary>
        private void SaveAppraisalObjectiveCompleted(IAsyncResult result)
        {
            try
            {
                var ls = DataManager.DataAccess.GetList<IdObj>(result, true);
                if (ls.Count == 1)
                {
                    int i_Ans = ls[0].Id;

                    // The callback's thread is not known here, so every UI and list change is
                    // marshalled onto the main thread. This lambda runs later, outside the
                    // surrounding try, so its exceptions do not reach the catch below.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Add item to locally stored objectives
                        var obj = new AppraisalObjectives
                        {
                            AppraisalObjectiveId = i_Ans,
                            CreatedOnAppraisalAssignId = aav.AppraisalAssignId,
                            Active = 1,
                            ActionsFuture = "",
                            ActionsPast = "",
                            ActualCompletionDate = null,
                            ObjectiveTitle = ed_NewObjective.Text,
                            ObjectiveDescription = "",
                            ObjectiveType = aq_Question.QuestionParameters,
                            Measure = "",
                            Status = null,
                            SupportRequired = "",
                            EmployeeRating = null,
                            ManagerRating = null,
                            EmployeeComments = null,
                            ManagerComments = null,
                            CompletionType = null,
                            TargetCompletionDate = null,
                            MultiUserId = aav.EmployeeMultiUserId,
                        };
                        // The local list is updated before the redraw, so anything the redraw
                        // reads from ac_Parent already includes the new entry.
                        ac_Parent.l_AppraisalObjectives.Add(obj);

                        // reload objectives on currect question
                        ac_Parent.DrawAppraisalQuestions(aq_Question.AppraisalSectionId);

                        // then show alert
                        DisplayAlert("Success", "Objective Created", "OK");
                    });
                }
            }
            catch (Exception exception)
            {
                // Catches failures from reading the result or from scheduling the UI work, and
                // hands them to the shared fault handler.
                DataManager.GenericFaultHandling(exception);
            }
        }
        #endregion
    }
}
