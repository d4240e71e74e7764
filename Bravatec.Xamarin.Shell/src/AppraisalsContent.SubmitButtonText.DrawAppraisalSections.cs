// Left out of the build (see README): the first commit's DrawAppraisalSections of AppraisalsContent.SubmitButtonText.cs; AppraisalsContent.DrawAppraisalSections.cs holds the one built
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace Bravatec.Xamarin.Shell
{
    /// <summary>
    /// Appraisal Content
    /// </summary>
    public partial class AppraisalsContent : MenuContainerPage
    {
        /// <summary>
        /// Draw Appraisal Sections
        /// </summary>
        /// <param name="l_Sections">List of Sections</param>
        private void DrawAppraisalSections(List<AppraisalSections> l_Sections)
        {
            // Runs on the main thread because it replaces the children of the on-screen
            // sl_AppraisalSections.
            Device.BeginInvokeOnMainThread(() =>
            {
                //clear existing
                sl_AppraisalSections.Children.Clear();


                // Each section becomes a 150-wide white Grid holding its bold title; both the Grid
                // and the Label carry the section id in ClassId.
                foreach (AppraisalSections a in l_Sections)
                {
                    Label lbl = new Label() { ClassId = a.AppraisalSectionId.ToString(), WidthRequest = 150, Text = a.Title, TextColor = DataManager.Options.Secondary, FontSize = DataManager.Options.PrimaryTextSize, FontAttributes = FontAttributes.Bold };
                    // One branding name uses TextFamily for the title; every other branding uses
                    // TopTitleFamily.
                    switch (DataManager.Options.BrandingName)
                    {
                        case "Loungers":
                            lbl.FontFamily = DataManager.Options.TextFamily;
                            break;
                        default:
                            lbl.FontFamily = DataManager.Options.TopTitleFamily;
                            break;
                    }

                    Grid g = new Grid() { ClassId = a.AppraisalSectionId.ToString(), ColumnSpacing = DataManager.Options.ColumnSpacing, WidthRequest = 150, BackgroundColor = Color.White };
                    g.Children.Add(lbl);

                    TapGestureRecognizer f = new TapGestureRecognizer();
                    // The handler uses the loop's section a, so each tile acts on its own section.
                    // On a tap it draws that section's questions, marks it selected, then updates
                    // the submit button for it.
                    f.Tapped += delegate
                    {
                        DrawAppraisalQuestions(a.AppraisalSectionId);

                        //Select Section
                        SectionPicker(a);

                        //Enable or disable submit button
                        EnableOrDisableSubmitButton(a.AppraisalSectionId);
                    };
                    g.GestureRecognizers.Add(f);
                    // Tiles are added in the same order as l_Sections.
                    sl_AppraisalSections.Children.Add(g);
                }
            });
        }
    }
}
