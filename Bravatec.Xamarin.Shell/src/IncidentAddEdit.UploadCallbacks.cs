/*
 * Handles the server replies for a document upload on the incident page, and defines a list-item
 * type and a tab enum. UploadFilePartCompleted reads each part's reply and, on "Success", calls
 * UploadNextChunk to continue the chain. EndDocumentUploadCompleted takes the returned value as
 * the stored file's URL and records a new Documents entry. Every failure path re-enables
 * btn_Upload, redraws the document list and shows an alert on the main thread.
 */
using System;
using System.ComponentModel;
using Bravatec.Xamarin.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using System.Net.Http;

namespace Bravatec.Xamarin.Shell
{
    public partial class IncidentAddEdit : CorePage
    {
        /// <summary>
        /// The reply is read as a StringResult. Any non-blank Value counts as success and becomes
        /// the AzureUrl; a blank Value or a thrown exception ends in an alert instead.
        /// </summary>
        private void EndDocumentUploadCompleted(IAsyncResult result)
        {
            try
            {
                var sr = this.DataManager.DataAccess.GetObject<StringResult>(result);
                if (!string.IsNullOrWhiteSpace(sr.Value))
                {
                    // The upload id is kept in l_NewUploadedDocIds as well as in l_Docs, so newly
                    // added documents can be told apart from the rest.
                    l_NewUploadedDocIds.Add(this.i_UploadId);

                    l_Docs.Add(new Documents()
                    {
                        Active = 1,
                        AzureUrl = sr.Value,
                        CreateId = ((MultiUser)this.DataManager.MultiUser).MultiUserId,
                        DefaultDocument = 0,
                        DocumentId = i_UploadId,
                        DocumentType = "Incident",
                        FileName = "MobileUpload" + s_UploadFileExtension,
                        ItemId = 0,
                        MultiUserId = isSiteIncidents ? s_Site.SiteMultiUserId : ((MultiUser)this.DataManager.MultiUser).MultiUserId,
                        UploadDate = DateTime.Now
                    });

                    // The document is saved right away only when i_Incident is set; otherwise it
                    // stays only in l_Docs.
                    if (i_Incident != null) { SaveNextIncidentDocument(); }

                    // Button and list changes are posted to the main thread because this callback
                    // may run on another thread.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.btn_Upload.IsEnabled = true;
                        this.DrawDocs();
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.btn_Upload.IsEnabled = true;
                        this.DrawDocs();
                        this.DisplayAlert("Upload Failed", "Unknown Error", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.btn_Upload.IsEnabled = true;
                    this.DrawDocs();
                    this.DisplayAlert("Error", ex.Message, "OK");
                });
            }
        }

        /// <summary>
        /// Moves the chunk chain along. Only the exact text "Success" calls UploadNextChunk; any
        /// other non-blank reply is shown as the failure message. The button stays disabled while
        /// chunks keep going.
        /// </summary>
        private void UploadFilePartCompleted(IAsyncResult result)
        {
            try
            {
                var sr = this.DataManager.DataAccess.GetObject<StringResult>(result);
                if (!string.IsNullOrWhiteSpace(sr.Value))
                {
                    if (sr.Value == "Success")
                    {
                        UploadNextChunk();
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            this.btn_Upload.IsEnabled = true;
                            this.DrawDocs();
                            this.DisplayAlert("Upload Failed", sr.Value, "OK");
                        });
                    }
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        this.btn_Upload.IsEnabled = true;
                        this.DrawDocs();
                        base.DisplayAlert("Upload Failed", "Unknown Error", "OK");
                    });
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.btn_Upload.IsEnabled = true;
                    this.DrawDocs();
                    // ex.ToString() shows the stack trace too, unlike the ex.Message alert in
                    // EndDocumentUploadCompleted.
                    this.DisplayAlert("Upload Failed", ex.ToString(), "OK");
                });
            }
        }

        /// <summary>
        /// Wraps Documents for list display: the title is FileName, the description is empty and
        /// the spacing is zero, while the colours are set by the caller.
        /// </summary>
        public class ListViewItemDocument : Documents
        {
            public string TitleText { get { return this.FileName; } }
            public string DescriptionText { get { return ""; } }
            public Color TextColour { get; set; }
            public Color BackgroundColour { get; set; }
            public GridLength Spacing { get { return new GridLength(0, GridUnitType.Absolute); } }
        }

        /// <summary>
        /// Members take int values in order, from General = 0 to Other = 13.
        /// </summary>
        enum Tabs
        {
            General,
            Description,
            Details,
            VisitDetails,
            InjuredParty,
            OffendingParty,
            Injuries,
            Witnesses,
            ComplaintDetails,
            Guest,
            Pub,
            FollowUp,
            Documents,
            Other
        }
    }
}
