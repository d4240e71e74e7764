/*
 * Shapes that webservice JSON replies deserialise into; callers first rename the "<Method>Result"
 * key to "d".
 */
using System;
using System.Collections.Generic;

namespace Bravatec.Xamarin.Forms
{
	public class WebServiceResult
	{
		public object d;
	}
	public class ListResult
	{
		/// <summary>
		/// GetList and GetDataSet re-parse each non-null element into T.
		/// </summary>
		public List<object> d;
	}
	/// <summary>
	/// GetObject reads only Message from an error body.
	/// </summary>
	public class ExceptionDetailResult
	{
		public Exception ExceptionDetail;
		public string ExceptionType;

		public string Message;
		public string StackTrace;
	}
	public class StringResult
	{
		public string d;
		public string Value
		{
			get
			{
				return d;
			}
		}
	}
	public class BoolResult
	{
		public bool d;
		public bool Value { 
			get { 
				return d; 
			} 
		}
	}
	public class IntResult
	{
		public int d;
		public int Value { 
			get { 
				return d; 
			} 
		}
	}
}
