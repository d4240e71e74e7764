using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Bravatec.Xamarin.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace LanlaLia.Tests
{
	public class DataAccessTests
	{
		// Answers one request on 127.0.0.1 and hands back the body the app sent
		static (HttpListener listener, string url) Listen()
		{
			// A TcpListener on port 0 gets a free port from the system; it is released so
			// HttpListener can bind the same port.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			var listener = new HttpListener();
			// HttpListener prefixes must end in a slash.
			string url = "http://127.0.0.1:" + port + "/MobileDataAccess/Service1.svc/";
			listener.Prefixes.Add(url);
			listener.Start();
			return (listener, url);
		}

		static byte[] Answer(HttpListener listener, int status, string reply)
		{
			// GetContext blocks until the client's request arrives, so Answer is called after the
			// client call has started.
			var ctx = listener.GetContext();
			var ms = new MemoryStream();
			ctx.Request.InputStream.CopyTo(ms);
			ctx.Response.StatusCode = status;
			var bytes = Encoding.UTF8.GetBytes(reply);
			ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
			ctx.Response.Close();
			return ms.ToArray();
		}

		[Fact]
		public void CallProcedure_SendsUtf16Json_AndGetListReadsDoubleEncodedRows()
		{
			var (listener, url) = Listen();
			using (listener)
			{
				Options.WebserviceUrl = url;
				Options.ForceCustomWebserviceInProduction = true;
				Options.DebugWebserviceCalls = false;
				var dataAccess = new DataAccess();
				var rows = new TaskCompletionSource<List<Roles>>();

				dataAccess.CallProcedure("session-1", "GetRoles", new List<Param> { new Param("Multi_Id", 7), new Param("Filter", null) },
					ar => rows.SetResult(dataAccess.GetList<Roles>(ar)));

				// the service answers a JSON string holding the rows (WCF double encoding)
				var reply = JsonConvert.SerializeObject(new { CallProcedureResult = JsonConvert.SerializeObject(new[] { new { RoleId = 3, MultiId = 7, Description = "Café \"lead\"" } }) });
				var body = Answer(listener, 200, reply);

				// The body is decoded as UTF-16 (Encoding.Unicode); the null parameter arrives as
				// the string "null".
				var sent = JObject.Parse(Encoding.Unicode.GetString(body));
				Assert.Equal("session-1", (string)sent["Session"]);
				Assert.Equal("GetRoles", (string)sent["ProcedureName"]);
				Assert.Equal("Multi_Id", (string)sent["Params"][0]["Name"]);
				Assert.Equal(7, (int)sent["Params"][0]["Value"]);
				Assert.Equal("null", (string)sent["Params"][1]["Value"]);

				// The callback runs only after the reply, so this wait comes after Answer; ten
				// seconds bounds a hang.
				Assert.True(rows.Task.Wait(TimeSpan.FromSeconds(10)));
				var role = Assert.Single(rows.Task.Result);
				Assert.Equal(3, role.RoleId);
				Assert.Equal("Café \"lead\"", role.Description);
			}
		}

		[Fact]
		public void GetObject_ThrowsTheServersMessage_WhenTheSessionHasExpired()
		{
			var (listener, url) = Listen();
			using (listener)
			{
				Options.WebserviceUrl = url;
				Options.ForceCustomWebserviceInProduction = true;
				var dataAccess = new DataAccess();
				var error = new TaskCompletionSource<Exception>();

				dataAccess.GetData("GetUserSession", new List<Param> { new Param("Session", "old") }, ar =>
				{
					try { dataAccess.GetObject<string>(ar); error.SetResult(null); }
					catch (Exception ex) { error.SetResult(ex); }
				});
				// A 400 reply with a WCF-style fault body; GetObject must throw with the fault's
				// Message.
				Answer(listener, 400, "{\"ExceptionDetail\":null,\"ExceptionType\":\"System.Exception\",\"Message\":\"Session has expired.\",\"StackTrace\":null}");

				Assert.True(error.Task.Wait(TimeSpan.FromSeconds(10)));
				// The ?. turns a null result, meaning nothing was thrown, into a plain assertion
				// failure.
				Assert.Equal("Session has expired.", error.Task.Result?.Message);
			}
		}
	}
}
