using System;
using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// One webservice call as recorded by DataAccess.GetData when Options.DebugWebserviceCalls is on
	/// </summary>
	public class WebserviceLog
	{
		/// <summary>
		/// Name of the WCF method called
		/// </summary>
		public string MethodName { get; set; }

		/// <summary>
		/// Parameters passed to the method
		/// </summary>
		public List<Param> Params { get; set; }

		/// <summary>
		/// Base url of the webservice at the time of the call
		/// </summary>
		public string WebserviceUrl { get; set; }

		/// <summary>
		/// Full url the request was sent to
		/// </summary>
		public string RequestUrl { get; set; }

		/// <summary>
		/// Device.RuntimePlatform of the caller
		/// </summary>
		public string Platform { get; set; }

		/// <summary>
		/// Request body as sent
		/// </summary>
		public string ParamsJSON { get; set; }

		/// <summary>
		/// Encoded request body
		/// </summary>
		public byte[] ParamsBytes { get; set; }

		/// <summary>
		/// True while the request is being sent
		/// </summary>
		public bool Pending { get; set; }

		/// <summary>
		/// True once the request was sent without error
		/// </summary>
		public bool Success { get; set; }

		/// <summary>
		/// The error raised while sending, if any
		/// </summary>
		public Exception Exception { get; set; }
	}
}
