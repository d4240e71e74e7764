using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Bravatec.Core.Enums.Api;
using Bravatec.Core.Exceptions;
using Bravatec.Core.Exceptions.Api;
using Bravatec.Core.Interfaces.Api;
using Bravatec.Xamarin.Forms.Classes;
using Bravatec.Xamarin.Forms.Classes.Interfaces;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Plugin.DeviceInfo;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// Contains methods for talking to our wcf webservice
	/// </summary>
	public class DataAccess
	{
		/// <summary>
		/// Gates the network-error alert. The alert shows only while this is true, and then this is
		/// cleared, so repeated failures produce one alert until something sets it back.
		/// </summary>
		public bool hasNetwork;
		/// <summary>
		/// Static, so every DataAccess instance appends to the same log, and only while
		/// DebugWebserviceCalls is on.
		/// </summary>
		private static List<WebserviceLog> _webserviceLog = new List<WebserviceLog>();

		public DataAccess()
		{
			// Returning false makes the timer fire once, 10 seconds after construction.
			Device.StartTimer(TimeSpan.FromSeconds(10), () =>
			{
				if (Options.DebugWebserviceCalls)
				{
					Application.Current.MainPage.DisplayAlert("DataAccess - Debug", "Debug enabled for Data Access. This should NOT be enabled for production apps. If you see this warning please contact BRAVATEC Online.", "Close");
				}
				return false;
			});
		}
		public static List<WebserviceLog> WebserviceLog
		{
			// The copy isolates the list, but the entries are shared, and their Pending and
			// Success values still change as requests finish.
			get
			{
				//return a copy of the log
				return new List<WebserviceLog>(_webserviceLog);
			}
		}
		/// <summary>
		/// URL for the webservice
		/// </summary>
		public static string WEBSERVICE_URL
		{
			get { return Options.WebserviceUrl; }
		}

		private readonly ISettingsManager SettingsManager = DependencyService.Get<ISettingsManager>();

		/// <summary>
		/// One client per instance. GetApiResponse clears its default headers before each call
		/// because ApiUploadFile sets them.
		/// </summary>
		private readonly HttpClient client = new HttpClient();

		/// <summary>
		/// Calls a BRAVATEC stored procedure via the WCF webservice
		/// </summary>
		/// <param name="Session">The current session</param>
		/// <param name="ProcedureName">Name of the stored SQL procedure</param>
		/// <param name="Params">List of parameters sent to the stored procedure</param>
		/// <param name="CompletedEvent">Callback which will invoke when the webservice responds</param>
		public void CallProcedure(string Session, string ProcedureName, List<Param> Params, AsyncCallback CompletedEvent)
		{

			// Rewrites null values in the caller's own Param objects to the text "null" before
			// serialising.
			foreach (var param in Params.Where(w => w.Value == null))
			{
				param.Value = "null";
			}				

			// Params are sent as a pre-serialised string tagged json, so GetData splices them into
			// the body unquoted.
			var pm = JsonConvert.SerializeObject(Params);

			GetData("CallProcedure", new List<Param> {
				new Param(Name: "Session", Value: Session),
				new Param(Name: "ProcedureName", Value: ProcedureName),
				new Param(Name: "Params", Type: "json", Value: pm, Direction: "Input"),
				}, CompletedEvent);
		}
		/// <summary>
		/// Calls another wcf webservice. BRAVATEC only.
		/// </summary>
		/// <param name="Session">The current session</param>
		/// <param name="MethodName">Name of the WCF webservice method</param>
		/// <param name="Params">List of parameters sent to the webservice</param>
		/// <param name="CompletedEvent">Callback which will invoke when the webservice responds</param>
		public void CallMIRIVO(string Session, string MethodName, List<Param> Params, AsyncCallback CompletedEvent)
		{
			var pm = JsonConvert.SerializeObject(Params);

			GetData("CallMIRIVO", new List<Param> {
				new Param(Name: "Session", Value: Session),
				new Param(Name: "MethodName", Value: MethodName),
				new Param(Name: "Params", Type: "json", Value: pm, Direction: "Input"),
				}, CompletedEvent);
		}

		/// <summary>
		/// Calls another wcf webservice. BRAVATEC only.
		/// </summary>
		/// <param name="Session">The current session</param>
		/// <param name="MethodName">Name of the WCF webservice method</param>
		/// <param name="Params">List of parameters sent to the webservice</param>
		/// <param name="CompletedEvent">Callback which will invoke when the webservice responds</param>
		public void CallMIRIVOChunk(string Session, string MethodName, List<Param> Params,
			int PageIndex, int PageSize, bool CurrentUserAtTop, string SortString, string FilterString, AsyncCallback CompletedEvent)
		{
			var pm = JsonConvert.SerializeObject(Params);

			GetData("CallMIRIVOChunk", new List<Param> {
				new Param(Name: "Session", Value: Session),
				new Param(Name: "MethodName", Value: MethodName),
				new Param(Name: "Params", Type: "json", Value: pm, Direction: "Input"),
				new Param(Name: "PageIndex", Value: PageIndex),
				new Param(Name: "PageSize", Value: PageSize),
				new Param(Name: "CurrentUserAtTop", Value: CurrentUserAtTop),
				new Param(Name: "SortString", Value: SortString),
				new Param(Name: "FilterString", Value: FilterString),
			}, CompletedEvent);
		}
		/// <summary>
		/// Makes the request in JSON format, you need to pass in the result type and callback for WebserviceCallback
		/// </summary>
		/// <param name="MethodName">Name of the WCF service in the webservice</param>
		/// <param name="Params">List of parameters for the SQL stored procedure</param>
		/// <param name="CompletedEvent">Callback to invoke when a response is received</param>
		public bool GetData(string MethodName, List<Param> Params, AsyncCallback CompletedEvent)
		{
			// A null Session is only reported to Crashes and returns false; the callback is never
			// invoked.
			if (Params.Any(a => a.Name == "Session") && Params.First(f => f.Name == "Session").Value == null)
			{
				var webAppException = new NullReferenceException($"DataAccess.GetData called with following arguments\n\tMethodName: {MethodName}\n\tParams: {Params}\n\tApp: {DependencyService.Get<IDeviceInfo>().GetBundleIdentifier()}");
				Crashes.TrackError(webAppException);
				return false;
			}

			var wsl = new WebserviceLog
			{
				MethodName = MethodName,
				Params = Params,
				WebserviceUrl = WEBSERVICE_URL,
				Platform = Device.RuntimePlatform
			};

			// Entries are kept only in debug mode, but wsl is still filled in, so the code below
			// runs the same either way.
			if (Options.DebugWebserviceCalls)
			{
				_webserviceLog.Add(wsl);
			}

			try
			{
				var uri = WEBSERVICE_URL + MethodName;
				wsl.RequestUrl = uri;
				var req = (HttpWebRequest)WebRequest.Create(uri);
				req.Method = "Post";
				req.ContentType = "application/json";

				Encoding enc = new UTF8Encoding(false);
				// Android and iOS send UTF-16 little-endian bytes. Other platforms send ASCII,
				// with '?' for anything above 127.
				if (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS")
					enc = Encoding.Unicode;

				// The body is built by hand. json-typed values go in verbatim; others are
				// serialised with Microsoft dates ("\/Date(ms)\/"). For example, Session "abc"
				// plus a json-typed Params of "[]" gives {"Session":"abc","Params":[]}.
				string jsonString = "{";
				foreach (Param p in Params)
				{
					jsonString += "\"" + p.Name + "\":";
					if (p.Type.ToLower() == "json")
						jsonString += p.Value.ToString() + ",";
					else
						jsonString += JsonConvert.SerializeObject(p.Value, new JsonSerializerSettings
						{
							DateFormatHandling = DateFormatHandling.MicrosoftDateFormat
						}) + ",";
				}
				// Drops the trailing comma; with no params the body is {}.
				if (jsonString.EndsWith(",", StringComparison.Ordinal))
					jsonString = jsonString.Substring(0, jsonString.Length - 1);
				jsonString += "}";

				wsl.ParamsJSON = jsonString;

				byte[] bytes = null;
				if (Device.RuntimePlatform == "Android" || Device.RuntimePlatform == "iOS")
				{
					bytes = enc.GetBytes(jsonString);
				}
				else
				{
					bytes = DataAccess.GetAsciiBytes(jsonString);
				}

				wsl.ParamsBytes = bytes;

				var request_info = new RequestInfo()
				{
					RequestObject = req,
					ParameterBytes = bytes,
					CompletedEvent = CompletedEvent
				};

				// Returning true only means the request was started; the outcome arrives later
				// through CompletedEvent.
				wsl.Pending = true;
				req.BeginGetRequestStream((ir) =>
				{
					GetRequestStreamEnd(ir, wsl);
				}, request_info);

				return true;
			}
			catch (Exception ex)
			{
				wsl.Pending = false;
				wsl.Success = false;
				wsl.Exception = ex;

				// Marshalled to the main thread because DisplayAlert has to run there.
				Device.BeginInvokeOnMainThread(() =>
				{
					if (hasNetwork)
					{
						hasNetwork = false;
						_ = Application.Current.MainPage.DisplayAlert("Network Error", "There was a problem accessing the network, please check your connection and try again. Any changes which you've made may not have taken effect", "OK");
					}
				});

				return false;
			}

		}

		/// <summary>
		/// Gets the byte data for an ascii encoded string
		/// </summary>
		/// <param name="s">String to encode</param>
		/// <returns>encoded bytes</returns>
		public static byte[] GetAsciiBytes(String s)
		{
			// One byte per UTF-16 unit, so "é" becomes '?' and a surrogate pair becomes "??".
			byte[] data = new byte[s.Length];
			for (int x = 0; x < s.Length; x++)
			{
				char c = s[x];
				if (c <= 127)
					data[x] = (byte)c;
				else
					data[x] = (byte)'?'; // encode as an ASCII '?'
			}
			return data;
		}

		/// <summary>
		/// events which run on BeginGetRequestStream 
		/// </summary>
		/// <param name="result"></param>
		private void GetRequestStreamEnd(IAsyncResult result, WebserviceLog log)
		{
			try
			{
				// Any state other than a RequestInfo is ignored, and the log entry stays pending.
				if (result.AsyncState != null && result.AsyncState is RequestInfo)
				{
					var reqi = (RequestInfo)result.AsyncState;
					using (Stream stream = reqi.RequestObject.EndGetRequestStream(result))
					{
						// Create data to write to the request
						if (reqi.ParameterBytes != null)
						{
							// Write the data to the stream.
							stream.Write(reqi.ParameterBytes, 0, reqi.ParameterBytes.Length);
						}
					}

					if (reqi.CompletedEvent != null)
					{
						// The request itself is passed as the state, which GetObject, GetList and
						// GetDataSet cast back from AsyncState. Without a callback, no response is
						// ever requested.
						reqi.RequestObject.BeginGetResponse(reqi.CompletedEvent, reqi.RequestObject);
					}
					//set object success to true on complete
					if (log != null)
					{
						// Success here means the body was written, not that the server replied
						// successfully.
						log.Success = true;
						log.Pending = false;
					}
				}
			}
			catch (Exception ex)
			{
				if (log != null)
				{
					log.Pending = false;
					log.Success = false;
					log.Exception = ex;
				}

				Device.BeginInvokeOnMainThread(() =>
				{
					if (hasNetwork)
					{
						hasNetwork = false;
						_ = Application.Current.MainPage.DisplayAlert("Network Error", "There was a problem accessing the network, please check your connection and try again. Any changes which you've made may not have taken effect", "OK");
					}
				});
			}
		}

		/// <summary>
		/// Deserialises a json object into Type "T" from a webservice call
		/// </summary>
		/// <typeparam name="T">Type to deserialise into</typeparam>
		/// <param name="result">Full response returned by the webservice (getresponse callback)</param>
		/// <returns>"T" object loaded with values from the webservice</returns>
		public T GetObject<T>(IAsyncResult result)
		{
			// default(T) is null for reference types and 0 or false for value types.
			if (result == null || result.AsyncState == null)
				return default(T);

			HttpWebRequest request = (HttpWebRequest)result.AsyncState;
			try
			{
				using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(result))
				{
					using (StreamReader sr = new StreamReader(response.GetResponseStream()))
					{
						String responseData = sr.ReadToEnd();
						// The last URL segment is the method name, and the reply key is that name
						// plus Result (CallProcedureResult for CallProcedure). Renaming the key to
						// d lets WebServiceResult read it.
						String wsRequest = request.RequestUri.AbsoluteUri.Substring(request.RequestUri.AbsoluteUri.LastIndexOf("/") + 1);
						var returnObject = JsonConvert.DeserializeObject<WebServiceResult>(responseData.Replace("\"" + wsRequest + "Result\":", "\"d\":"));

						string dataS = returnObject.d != null ? returnObject.d.ToString() : "";

						// A value that is not an object is wrapped as a string, so 5 becomes
						// {"d":"5"} and T needs a d property to read it. A null d gives {"d":""}.
						if (dataS.IndexOf("{") != 0)
							dataS = "{\"d\":\"" + dataS.Replace("\"", "\\\"") + "\"}";

						return JsonConvert.DeserializeObject<T>(dataS);
					}
				}
			}

			catch (WebException ex)
			{
				// The Message from the error body becomes the exception text; other errors keep
				// the WebException message.
				if (ex.Response != null)
				{
					using (StreamReader sr = new StreamReader(ex.Response.GetResponseStream()))
					{
						String responseData = sr.ReadToEnd();
						throw new Exception(JsonConvert.DeserializeObject<ExceptionDetailResult>(responseData).Message);
					}
				}
				if (!String.IsNullOrWhiteSpace(ex.Message))
				{
					throw new Exception(ex.Message);
				}

				throw new Exception("GetObject error");
			}
			finally
			{
				// Aborts when no response arrived, so the connection is released.
				if (request != null && !request.HaveResponse)
				{
					request.Abort();
				}
			}
		}

		/// <summary>
		/// Deserialises a json object into T
		/// </summary>
		/// <typeparam name="T">Type to serialise into</typeparam>
		/// <param name="result">Full result of the web response from the webservice</param>
		/// <param name="JsonStringData">Is the contents of this list JSON object data in string format? Where attributes of the object will have double quotes, e.g. {"d":"[{\"ID\":55}]"} Entire object being wrapped in quotation marks. Used by the DataAccess only right now.</param>
		/// <returns>List of objects deserialised from a web service response</returns>
		public List<T> GetList<T>(IAsyncResult result, bool JsonStringData = true, Page page = null)
		{
			if (result == null || result.AsyncState == null)
				return new List<T>();

			HttpWebRequest request = (HttpWebRequest)result.AsyncState;

			try
			{
				using (StreamReader sr = new StreamReader(((HttpWebResponse)request.EndGetResponse(result)).GetResponseStream()))
				{
					String responseData = sr.ReadToEnd();
					if (responseData == null)
						return new List<T>();

					//responseData yet to fully convert - not ready for serialisation

					String wsRequest = request.RequestUri.AbsoluteUri.Substring(request.RequestUri.AbsoluteUri.LastIndexOf("/") + 1);

					//maybe bad for efficeny but this is how I'm removing the \" junk from responseData
					responseData = responseData.Replace("\"" + wsRequest + "Result\":", "\"d\":");

					if (JsonStringData)
					{
						// With JsonStringData, the d array arrives as a JSON string; this unwraps
						// it and removes one level of escaping.
						responseData = responseData.Replace("{\"d\":\"[", "{\"d\":[").Replace("\\\"", "\"").Replace("\\\\", "\\").Replace("\\/", "/");
						var pos = 0;
						while (responseData.IndexOf("\\", pos) != -1)
						{
							pos = responseData.IndexOf("\\", pos);
							var next = responseData[pos + 1];
							if ("nrtv'\"\\?".Contains(next))
							{
								pos += 2;
							}
							else
							{
								responseData = responseData.Insert(pos, "\\");
								pos += 3;
							}
						}

						// Turns the closing ]"} of the unwrapped string back into ]}.
						if (responseData.EndsWith("]\"}"))
							responseData = responseData.Substring(0, responseData.Length - 3) + "]}";
					}

					//deserialize to ListResult so we can pass back a list of deserialised objects to activity
					ListResult l_DeserialisedResult;
					try
					{
						// Any parse failure returns an empty list, the same result as a reply with
						// no rows.
						l_DeserialisedResult = JsonConvert.DeserializeObject<ListResult>(responseData);
					}
					catch (Exception ex)
					{
						ex.ToString();
						return new List<T>();
					}

					//only return the objects in this list which are not null

					List<T> l_Result = new List<T>();
					// Items are parsed one by one. Nulls and items that fail to convert are
					// dropped, so the list can be shorter than the reply.
					if (l_DeserialisedResult != null && l_DeserialisedResult.d != null)
						foreach (var i in l_DeserialisedResult.d)
						{
							if (i != null)
							{
								try
								{
									T o = JsonConvert.DeserializeObject<T>(i.ToString());
									l_Result.Add(o);
								}
								catch
								{
									//do nothing??? ignore object?!!!
								}
							}
						}

					try
					{
						//search the property values for strings with \\u
						//replace with correct character
						l_Result = ConvertUnicodeInStrings(l_Result);

						return l_Result;
					}
					catch
					{
						return new List<T>();
					}
				}

			}
			catch (Newtonsoft.Json.JsonReaderException ex)
			{
				ex.ToString();
				return new List<T>();
			}
			catch (WebException ex)
			{
				if (page != null)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						page.DisplayAlert("Error in GetList()", ex.Message, "Close");
					});
				}
				// A dropped connection or a missing response body returns an empty list; otherwise
				// the server's message is thrown.
				if (ex.Message != null && ex.Message.Contains("Error getting response stream (ReadDone1): ReceiveFailure") || ex.Response == null)
				{
					return new List<T>();
				}

				using (StreamReader sr = new StreamReader(ex.Response.GetResponseStream()))
				{
					String responseData = sr.ReadToEnd();
					if (responseData == null)
						return new List<T>();
					// Takes the text between "exception message is '" and the next single quote
					// from an HTML error page, or between "Message":" and the next double quote
					// from a JSON one.
					String mirivoMessage1 = "<p>The server encountered an error processing the request. The exception message is '";
					String mirivoMessage2 = "\"Message\":\"";
					if (responseData.Contains(mirivoMessage1))
					{
						int indxMessageBegin = responseData.IndexOf(mirivoMessage1, StringComparison.Ordinal) + mirivoMessage1.Length;
						int lngMessage = responseData.IndexOf("'", indxMessageBegin + 1, StringComparison.Ordinal) - indxMessageBegin;
						throw new Exception(responseData.Substring(indxMessageBegin, lngMessage));
					}
					else if (responseData.Contains(mirivoMessage2))
					{
						int indxMessageBegin = responseData.IndexOf(mirivoMessage2, StringComparison.Ordinal) + mirivoMessage2.Length;
						int lngMessage = responseData.IndexOf("\"", indxMessageBegin + 1, StringComparison.Ordinal) - indxMessageBegin;
						throw new Exception(responseData.Substring(indxMessageBegin, lngMessage));
					}
					else
						throw new Exception("Unknown Error");
				}
			}
		}

		/// <summary>
		/// Same contract as GetList, but for replies holding several tables, each introduced by
		/// "ProcedureDataTable"; all their rows are merged into one list of T.
		/// </summary>
		public List<T> GetDataSet<T>(IAsyncResult result, bool JsonStringData = true, Page page = null)
		{
			if (result == null || result.AsyncState == null)
				return new List<T>();

			HttpWebRequest request = (HttpWebRequest)result.AsyncState;

			try
			{
				using (StreamReader sr = new StreamReader(((HttpWebResponse)request.EndGetResponse(result)).GetResponseStream()))
				{
					String responseData = sr.ReadToEnd();
					if (responseData == null)
						return new List<T>();

					//responseData yet to fully convert - not ready for serialisation

					String wsRequest = request.RequestUri.AbsoluteUri.Substring(request.RequestUri.AbsoluteUri.LastIndexOf("/") + 1);

					//maybe bad for efficeny but this is how I'm removing the \" junk from responseData
					responseData = responseData.Replace("\"" + wsRequest + "Result\":", "\"d\":");

					ListResult l_DeserialisedResult;
					String s_ResultToDeserialise = "{\"d\":[";

					if (JsonStringData)
					{
						//Split out the string dates by Json date
						List<String> sDates = new List<String>();
						// The text before the first marker holds no rows and is dropped; a reply
						// without the marker is kept whole.
						sDates = responseData.Split(new String[] { "ProcedureDataTable" }, StringSplitOptions.None).ToList();

						//when splitting off the Procedure name by ProcedureDataTable, the first element will be null, which we dont want.
						if (sDates.Count > 1)
							sDates.RemoveAt(0);

						for (int i = 0; i < sDates.Count; i++)
						{
							// Each piece is cut from its first "[", unescaped as in GetList,
							// stripped of its wrappers, and then joined to the others with commas.
							sDates[i] = sDates[i].Substring(sDates[i].IndexOf("["));

							sDates[i] = sDates[i].Replace("{\"d\":\"[", "{\"d\":[").Replace("\\\"", "\"").Replace("\\\\", "\\").Replace("\\/", "/");
							var pos = 0;
							while (sDates[i].IndexOf("\\", pos) != -1)
							{
								pos = sDates[i].IndexOf("\\", pos);
								var next = sDates[i][pos + 1];
								if ("nrtv'\"?".Contains(next))
								{
									pos += 2;
								}
								else if ("\\".Contains(next))
								{
									pos += 2;
								}
								else
								{
									sDates[i] = sDates[i].Insert(pos, "\\");
									pos += 3;
								}
							}



							//Some data sets use "[]" to wrap elements, but some of our SPs dont, sometimes \"" will be returned instead, so we need to replace these
							//characters with "" to ensure it's an actual JSON object.
							sDates[i] = sDates[i].Replace("[", "").Replace("]\"", "").Replace("}}\"", "").Replace("}\"}", "}");


							//Readd the comma where the split function removed it.
							if (i + 1 < sDates.Count)
								sDates[i] += ",";

							s_ResultToDeserialise += sDates[i];
						}
					}


					//deserialize to ListResult so we can pass back a list of deserialised objects to activity
					l_DeserialisedResult = JsonConvert.DeserializeObject<ListResult>(JsonStringData ? s_ResultToDeserialise : responseData);

					//only return the objects in this list which are not null
					List<T> l_Result = new List<T>();
					if (l_DeserialisedResult != null && l_DeserialisedResult.d != null)
						foreach (var i in l_DeserialisedResult.d)
						{
							if (i != null)
							{
								try
								{
									T o = JsonConvert.DeserializeObject<T>(i.ToString());
									l_Result.Add(o);
								}
								catch
								{
									//do nothing??? ignore object?!!!
								}
							}
						}

					try
					{
						//search the property values for strings with \\u
						//replace with correct character
						l_Result = ConvertUnicodeInStrings(l_Result);

						return l_Result;
					}
					catch
					{
						return new List<T>();
					}
				}

			}
			catch (Newtonsoft.Json.JsonReaderException ex)
			{
				ex.ToString();
				return new List<T>();
			}
			catch (WebException ex)
			{
				if (page != null)
				{
					Device.BeginInvokeOnMainThread(() =>
					{
						page.DisplayAlert("Error in GetList()", ex.Message, "Close");
					});
				}
				if (ex.Message != null && ex.Message.Contains("Error getting response stream (ReadDone1): ReceiveFailure") || ex.Response == null)
				{
					return new List<T>();
				}

				using (StreamReader sr = new StreamReader(ex.Response.GetResponseStream()))
				{
					String responseData = sr.ReadToEnd();
					if (responseData == null)
						return new List<T>();
					String mirivoMessage1 = "<p>The server encountered an error processing the request. The exception message is '";
					String mirivoMessage2 = "\"Message\":\"";
					if (responseData.Contains(mirivoMessage1))
					{
						int indxMessageBegin = responseData.IndexOf(mirivoMessage1, StringComparison.Ordinal) + mirivoMessage1.Length;
						int lngMessage = responseData.IndexOf("'", indxMessageBegin + 1, StringComparison.Ordinal) - indxMessageBegin;
						throw new Exception(responseData.Substring(indxMessageBegin, lngMessage));
					}
					else if (responseData.Contains(mirivoMessage2))
					{
						int indxMessageBegin = responseData.IndexOf(mirivoMessage2, StringComparison.Ordinal) + mirivoMessage2.Length;
						int lngMessage = responseData.IndexOf("\"", indxMessageBegin + 1, StringComparison.Ordinal) - indxMessageBegin;
						throw new Exception(responseData.Substring(indxMessageBegin, lngMessage));
					}
					else
						throw new Exception("Unknown Error");
				}
			}
		}

		/// <summary>
		/// Converts a \\u16 character into its unicode format in a result
		/// 
		/// Needed with CPLAPP-264
		/// </summary>
		/// <typeparam name="T">Datatype</typeparam>
		/// <param name="l_Result">Original result</param>
		/// <returns>Modified result</returns>
		private List<T> ConvertUnicodeInStrings<T>(List<T> l_Result)
		{
			// currentPos follows the foreach, so each object is read and written at its own index.
			int currentPos = 0;
			foreach (var obj in l_Result)
			{
				try
				{
					// Only string properties that have both a getter and a setter are converted.
					obj.GetType().GetProperties()
						.Where(w => w.PropertyType == typeof (String) && w.CanWrite && w.CanRead)
						.ForEach(fe =>
						{
							fe.SetValue(l_Result[currentPos], ((string) fe.GetValue(l_Result[currentPos]))
								.ConvertUnicode());
						});

					currentPos++;
				}
				catch
				{
				}
			}

			return l_Result;
		}

		/// <summary>
		/// Gets the response from the API and handles common errors like authentication status
		/// </summary>
		/// <param name="path">API endpoint relative path</param>
		/// <param name="requestMethod">Request method to use</param>
		/// <param name="logout">Function to be called if the session is expired</param>
		/// <param name="payload">Request body</param>
		/// <param name="throwExceptions">Throw exceptions from API</param>
		/// <returns>HttpResponseMessage</returns>
		private async Task<HttpResponseMessage> GetApiResponse(string path, RequestMethod requestMethod, Action logout, object payload = null, bool throwExceptions = false)
		{
#pragma warning disable 618
			// UWP specific warning
			client.DefaultRequestHeaders.Clear();
#pragma warning restore 618

			// Uri joining rules apply: a path starting with / replaces any path in the base, while
			// one without it is appended after the base's last /.
			Uri apiEndpoint = new Uri(Options.BravatecApiBaseUrl, path);

			HttpRequestMessage httpRequestMessage = new HttpRequestMessage()
			{
				RequestUri = apiEndpoint
			};

			if (payload != null)
			{
				StringContent httpContent = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
				httpRequestMessage.Content = httpContent;
			}

			// HTTP Headers
			httpRequestMessage.Headers.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
			// The stored token is decrypted with the device id on every call, so a newly saved
			// token is used immediately.
			var apiKey = SettingsManager.DecryptToken(SettingsManager.Load("ApiAuthToken"), CrossDeviceInfo.Current.Id);
			httpRequestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", apiKey);
			httpRequestMessage.Headers.Add("ApplicationKey", Options.ApplicationKey);

			// request method
			switch (requestMethod)
			{
				case RequestMethod.POST:
					httpRequestMessage.Method = HttpMethod.Post;
					break;
				case RequestMethod.PUT:
					httpRequestMessage.Method = HttpMethod.Put;
					break;
				case RequestMethod.PATCH:
					httpRequestMessage.Method = new HttpMethod("PATCH");
					break;
				case RequestMethod.DELETE:
					httpRequestMessage.Method = HttpMethod.Delete;
					break;
				case RequestMethod.GET:
				default:
					httpRequestMessage.Method = HttpMethod.Get;
					break;
			}

			var response = await client.SendAsync(httpRequestMessage);

			// Let the user know that their session is timed out
			var tokenExpired = response.StatusCode == System.Net.HttpStatusCode.Unauthorized && response.Headers != null && response.Headers.Contains("Token_Expired") && response.Headers.GetValues("Token_Expired").FirstOrDefault() == "true";
			if (tokenExpired)
			{
				await Application.Current.MainPage.DisplayAlert("Session timed out", "Your session has expired, please login again", "OK");
				logout?.Invoke();
			}

			// An expired token throws even when throwExceptions is false.
			if (!response.IsSuccessStatusCode && (throwExceptions || tokenExpired))
			{
				var errorResult = await response?.Content?.ReadAsStringAsync();

				Exception e = new ApiRequestFailedException(path, CallType.GET, payload, errorResult);

				try
				{
					// Get exception
					ExceptionDetails exceptionDetails = JsonConvert.DeserializeObject<ExceptionDetails>(errorResult);

					// Override the generic System.WebException message with the actual message off the API response object (if it has one)
					if (!string.IsNullOrWhiteSpace(response.ReasonPhrase))
					{
						exceptionDetails.Message = response.ReasonPhrase;
					}

					// Only exceptions implementing IException replace the generic
					// ApiRequestFailedException.
					Exception exception = exceptionDetails.GenerateException();

					// MAKE SURE THIS IS THE <Bravatec.Core.Interfaces.Api> EXCEPTION TYPE
					// The DetalException type contains BASE.NET inside which composites might not understand, we don't want to pass those back out as<Exception>
					if (exception is IException)
					{
						e = exception;
					}
				}
				finally
				{
					// Throwing inside finally means e is thrown even when parsing the error body
					// fails; that parse error is discarded.
					throw e;
				}
			}
			return response;
		}

		/// <summary>
		/// Calls a method against the BRAVATEC Api endpoint
		/// </summary>
		/// <typeparam name="T">Type returned by API</typeparam>
		/// <param name="path">Relative path</param>
		/// <param name="requestMethod">Request method</param>
		/// <param name="payload">Json payload</param>
		/// <param name="logout">Optional, logout handling</param>
		/// <param name="throwExceptions">Optional, whether to throw exceptions</param>
		/// <returns>(bool, expected return type)</returns>
		public async Task<(bool, T)> CallApiAsync<T>(string path, RequestMethod requestMethod, object payload = null, Action logout = null, bool throwExceptions = false)
		{
			HttpResponseMessage response = await GetApiResponse(path, requestMethod, logout, payload, throwExceptions);

			if (!response.IsSuccessStatusCode)
			{
				// A non-success status and an unparseable body both give (false, default); a body
				// of null gives (true, null).
				return (false, default(T));
			}

			var result = await response.Content.ReadAsStringAsync();

			try
			{
				return (true, JsonConvert.DeserializeObject<T>(result));
			}
			catch
			{
				return (false, default(T));
			}
		}

		public async Task<bool> CallApiNoContentAsync(string path, RequestMethod requestMethod, object payload = null, Action logout = null, bool throwExceptions = false)
		{
			HttpResponseMessage response = await GetApiResponse(path, requestMethod, logout, payload, throwExceptions);
			return response.IsSuccessStatusCode;
		}

		public async Task<bool> IsApiEnabled(Action logout = null)
		{
			var apiToken = SettingsManager.DecryptToken(SettingsManager.Load("ApiAuthToken"), CrossDeviceInfo.Current.Id);

			// Without a stored token, this returns false without calling the server.
			if (string.IsNullOrEmpty(apiToken))
			{
				return false;
			}

			return await CallApiNoContentAsync("/v1/account/token/validate", RequestMethod.GET, null, logout);
		}

		/// <summary>
		/// Uploads a file to our API
		/// </summary>
		/// <param name="path">Relative API path</param>
		/// <param name="requestMethod">Request method for endpoint</param>
		/// <param name="payload">File payload</param>
		/// <param name="name">File key</param>
		/// <param name="filename">File name</param>
		/// <param name="logout">Optional, function for logging out</param>
		/// <param name="throwExceptions">Optional, allow exceptions in the API response to bubble through</param>
		/// <returns>(bool, "" or error string)</returns>
		public async Task<(bool result, string error)> ApiUploadFile(string path, RequestMethod requestMethod, byte[] payload, string name, string filename, Action logout = null, bool throwExceptions = false)
		{
			Uri apiEndpoint = new Uri(Options.BravatecApiBaseUrl, path);
			var d = new MultipartFormDataContent();
			var fileContent = new ByteArrayContent(payload, 0, payload.Length);
			d.Add(fileContent, name, filename);

			// These headers go on the shared client defaults and are cleared once the reply
			// arrives.
			client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
			var apiKey = SettingsManager.DecryptToken(SettingsManager.Load("ApiAuthToken"), CrossDeviceInfo.Current.Id);
			client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", apiKey);
			client.DefaultRequestHeaders.Add("ApplicationKey", Options.ApplicationKey);

			var response = await client.PostAsync(apiEndpoint, d);

			// Let the user know that their session is timed out
			if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized && response.Headers != null && response.Headers.Contains("Token_Expired") && response.Headers.GetValues("Token_Expired").FirstOrDefault() == "true")
			{
				await Application.Current.MainPage.DisplayAlert("Session timed out", "Your session has expired, please login again", "OK");
				logout?.Invoke();
			}

#pragma warning disable 618
			// UWP specific warning
			client.DefaultRequestHeaders.Clear();
#pragma warning restore 618

			if (response.IsSuccessStatusCode)
			{
				return (true, ""); // File Uploaded
			}

			// Every failure returns this fixed text, not the server's message.
			return (false, "something went wrong when uploading your file");
		}
	}
}
