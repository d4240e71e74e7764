/*
 * Builds a "How To Play" page from server data, showing a spinner until three chained procedure
 * calls finish. First, Get_Generic_Link finds a link for the current user. Next, Get_Generic_Notes
 * loads the note text for the last link found. Then Get_Documents fetches guideline images for
 * those notes. GetAzureUrls and GetAzureStorageUrlCompleted resolve a storage URL for each image
 * one at a time. DrawPage then turns the '~'-separated note text into headers, body lines and
 * images. All steps share the note, the image list and the current document through fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bravatec.Xamarin.Forms;
using Bravatec.Xamarin.Forms.Menu;
using FFImageLoading.Forms;
using ImageCircle.Forms.Plugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Bravatec.Xamarin.Shell
{
    public class QuizGuidelines : MenuContainerPage
    {
        /// <summary>
        /// The constructor replaces this with a padded ScrollView. Its content starts as the loader
        /// and later becomes the finished layout.
        /// </summary>
        ScrollView g_main = new ScrollView();
        DataManager dataManager;
        /// <summary>
        /// The order matters: DrawPage hands these images out in sequence, one per header section.
        /// </summary>
        List<Bravatec.Xamarin.Forms.Documents> l_HelpImages = new List<Documents>();
        GenericNotes gn_Current;
        StackLayout sl_HowToPlay;

        ActivityIndicator ai_Loader;
        Options Options;
        Bravatec.Xamarin.Forms.Documents currentDoc;

        public QuizGuidelines(DataManager dm) : base(false)
        {
            dataManager = dm;
            this.Options = dm.Options;
            this.BackgroundColor = dm.Options.QuizPrimaryBGColor;
            this.Title = "How To Play";
            // The navigation bar is shown on iOS only.
            NavigationPage.SetHasNavigationBar(this, (Device.RuntimePlatform == Device.iOS));


            g_main = new ScrollView
            {
                Padding = 20,
            };




            sl_HowToPlay = new StackLayout { Orientation = StackOrientation.Vertical, Spacing = 25 };
            ai_Loader = new ActivityIndicator
            {
                IsVisible = true,
                IsRunning = true,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 20),
                Color = dm.Options.ActivityIndicatorColor
            };

            // The spinner stays as the page content until DrawPage runs. If no link or note comes
            // back, DrawPage is never reached.
            g_main.Content = ai_Loader;

            var parameters = new List<Param>()
            {
                { new Param("Object_Id", dm.MultiUser.MultiId) },
                { new Param("Object_Generic_Configuration_Table_Id", 2) },
                { new Param("Generic_Configuration_Key_Id", 1041) },
            };

            // All later requests start inside this callback, so each step waits for the previous
            // result.
            dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Link", parameters, new AsyncCallback(linkRes =>
            {
                List<Bravatec.Xamarin.Forms.GenericLink> l_link = dm.DataAccess.GetList<GenericLink>(linkRes, true, null);
                if (l_link.Count > 0)
                {
                    // When several links are returned, only the last one is used.
                    parameters = new List<Param>()
                    {
                        { new Param("Id", l_link.Last().Link_Id) },
                        { new Param("Generic_Configuration_Table_Id", 2) },
                    };

                    dm.DataAccess.CallProcedure(dm.SessionId, "Get_Generic_Notes", parameters, new AsyncCallback(notesRes =>
                    {
                        List<GenericNotes> l_notes = dm.DataAccess.GetList<GenericNotes>(notesRes, true, null);
                        // Only the last note is used; with an empty list it is null and the chain
                        // stops here.
                        gn_Current = l_notes.LastOrDefault();

                        if (gn_Current != null)
                        {

                            // The document query passes every returned note's Id as an IdList,
                            // along with the fixed document type.
                            dataManager.DataAccess.CallProcedure(dm.SessionId, "Get_Documents",
                            new List<Param>
                            {
                                new Param("MultiUserId", -1),
                                new Param("DocumentType", "Quiz Guidelines"),
                                new Param("IdList", "idlist", l_notes.Select(s => (object)s.Id).ToArray(), "Input"),
                            },
                            new AsyncCallback((ar2) =>
                            {
                                l_HelpImages = dataManager.DataAccess.GetList<Bravatec.Xamarin.Forms.Documents>(ar2, true, null);
                                // With no images, the page is drawn from the note text alone.
                                if (l_HelpImages != null && l_HelpImages.Count > 0)
                                {
                                    GetAzureUrls(l_HelpImages.First());
                                }
                                else
                                {
                                    DrawPage();
                                }

                            }));
                        }
                    }));
                }
            }));

            this.Content = g_main;
        }

        /// <summary>
        /// Records which document is being resolved, so the completion handler knows where to store
        /// the URL. The file name sent is DocumentId, an underscore, then FileName; for example, 12
        /// and "a.png" give "12_a.png".
        /// </summary>
        void GetAzureUrls(Bravatec.Xamarin.Forms.Documents doc)
        {
            currentDoc = doc;
            dataManager.DataAccess.GetData("GetAzureStorageUrl",
                        new List<Param>
                            {
                    new Param("Session", dataManager.SessionId),
                    new Param("ContainerName", "documents"),
                    new Param("FileName", doc.DocumentId + "_" + doc.FileName)
                            }, new AsyncCallback(GetAzureStorageUrlCompleted));
        }
        void GetAzureStorageUrlCompleted(IAsyncResult result)
        {
            try
            {
                // On a failed request, the catch passes the exception to GenericFaultHandling and
                // the page is not drawn.
                string returnVal = dataManager.DataAccess.GetObject<StringResult>(result).Value;
                Bravatec.Xamarin.Forms.Documents docUrl = currentDoc;
                if (docUrl != null)
                {
                    docUrl.AzureUrl = returnVal;
                }
                // Finds the next document after the current one that still lacks a URL. For
                // example, with images A, B and C and A just resolved, it skips one item and picks
                // B; after C, nothing is found and the page is drawn.
                Bravatec.Xamarin.Forms.Documents otherUrl = l_HelpImages.Skip(l_HelpImages.IndexOf(currentDoc) + 1).FirstOrDefault(f => String.IsNullOrWhiteSpace(f.AzureUrl));
                if (otherUrl != null)
                {
                    GetAzureUrls(otherUrl);
                }
                else
                {
                    DrawPage();
                }

            }
            catch (Exception ex)
            {
                dataManager.GenericFaultHandling(ex);
            }
        }



        void DrawPage()
        {
            // The UI is built inside BeginInvokeOnMainThread because this method is reached from
            // data-access callbacks.
            Device.BeginInvokeOnMainThread(() =>
            {


                // Empty pieces are dropped, so "a~~b" yields two sections.
                List<string> notes = gn_Current.Note.Split(new char[] { '~' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                Int32 imageIdx = 0;
                foreach (string text in notes)
                {
                    Documents image = null;
                    // If there are more headers than images, the later headers get no image,
                    // though the index still advances.
                    if (l_HelpImages.Count > imageIdx)
                    {
                        image = l_HelpImages[imageIdx];
                    }

                    // A section whose text starts with "header" (in any case) becomes a bold
                    // 22-point title. If an image is available, it is placed above that title.
                    Boolean isHeader = text.ToLower().StartsWith("header");
                    string main_text = text;
                    if (isHeader)
                    {
                        if (image != null)
                        {
                            sl_HowToPlay.Children.Add(new CachedImage { Source = image.AzureUrl, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, Margin = new Thickness(0, 10) });
                        }
                        imageIdx++;
                        // The text after "header-" is kept. For example, "Header-Rules" gives
                        // index 0, plus 7, so "Rules". Without the dash, IndexOf returns -1,
                        // giving 6, which still drops the six-letter prefix.
                        main_text = text.Substring(text.ToLower().IndexOf("header-") + 7);
                    }
                    sl_HowToPlay.Children.Add(new Label
                    {
                        Text = main_text,
                        FontAttributes = isHeader ? FontAttributes.Bold : FontAttributes.None,
                        HorizontalOptions = LayoutOptions.Center,
                        FontSize = isHeader ? 22 : 16,
                        TextColor = dataManager.Options.QuizPrimaryColor,
                        HorizontalTextAlignment = TextAlignment.Center
                    });


                }

                // Replaces the spinner with the finished stack in one step.
                g_main.Content = sl_HowToPlay;


            });
        }

    }
}
