/*
 * Holds the display values for one certificate row and exposes a share command that passes the row
 * back to its owning StatsCertificates page. objectPage must be set before the command runs.
 */
using System;
using System.Net.Http;
using Xamarin.Forms;
using Newtonsoft.Json;
using Plugin.DownloadManager;
using Plugin.DownloadManager.Abstractions;
using Xamarin.Essentials;

namespace Bravatec.Xamarin.Shell
{
    public class CertsListViewItem
    {
        private bool _navigating;

        public StatsCertificates objectPage { get; set; }

	    public ImageSource iconUrl { get; set; }

	    public ImageSource ShareIcon { get; set; } =
		    ImageSource.FromResource("Bravatec.Xamarin.Shell.Images.ShareIcon.png");

        public int SingleId { get; set; }
        public int MultiUserId { get; set; }
        public int ProductId { get; set; }
        public int CustomCourseId { get; set; }
        public int FakedPass { get; set; }

        public DateTime PassDate { get; set; }

        public Color TextColour { get; set; }

        public String CourseNameText { get; set; }
        public String DateText { get; set; }
        public Color BackgroundColour{ get; set; }
        public Color DividerColour{ get; set; }
        public int CertId { get; set; }
        public int EventCourseId { get; set; }

        public int IconMargin { get; set; }

	    public bool Navigating
	    {
		    get => _navigating;
		    set => _navigating = value;
	    }

		private Command _shareItem;
		
		/// <summary>
		/// The command is built on first access and cached, so all bindings share one instance; its
		/// can-execute check reads Navigating each time it is evaluated.
		/// </summary>
		public Command ShareItem => _shareItem ?? (_shareItem = new Command(ExecuteShare, () => !Navigating));
		
		void ExecuteShare()
		{
			// Command.Execute does not consult the can-execute check itself, so the flag is tested
			// again here.
			if(Navigating)
				return;

			objectPage.DownloadCertificate(this, true);
			// Cleared once the page call returns, so the row can be shared again.
			Navigating = false;
		}
	}
}
