/*
 * Carries one request's body bytes and callback from GetData to GetRequestStreamEnd.
 */
using System;
using System.Net;

namespace Bravatec.Xamarin.Forms
{
	public class RequestInfo
	{
		public HttpWebRequest RequestObject;
		public byte[] ParameterBytes;
		public AsyncCallback CompletedEvent;
	}
}
