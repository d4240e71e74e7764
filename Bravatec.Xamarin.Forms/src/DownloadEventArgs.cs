using System;
using PCLStorage;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// Progress of a document download (IDevice.IntentDocument callback)
	/// </summary>
	public class DownloadEventArgs : EventArgs
	{
		/// <summary>
		/// True once the file has been fully downloaded
		/// </summary>
		public bool Complete { get; set; }

		/// <summary>
		/// Set when the download failed or was cancelled
		/// </summary>
		public Exception Exception { get; set; }

		/// <summary>
		/// The file being downloaded to
		/// </summary>
		public IFile File { get; set; }

		/// <summary>
		/// Progress from 0 to 100
		/// </summary>
		public int CurrentPercentage { get; set; }
	}
}
