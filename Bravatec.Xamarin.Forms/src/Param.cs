using System;

namespace Bravatec.Xamarin.Forms
{
	/// <summary>
	/// One named value sent to the web service. Type is "string" and Direction is "Input" unless a
	/// constructor or setter changes them.
	/// </summary>
	public class Param
	{
		/// <summary>
		/// Name of the parameter
		/// </summary>
		private string s_Name = "";
		public string Name {
			get { return s_Name; }
			set { s_Name = value; }
		}
		/// <summary>
		/// The parameter type, normally string.
		/// Pass in JSON for user defined types so the data is not wrapped in double quotes,
		/// e.g. {"Field1":"Stuff", "Field2":"Stuff"}
		/// instead, we want   {"Param1":{"Field1":"Stuff", "Field2":"Stuff"}}
		/// </summary>
		private string s_Type = "string";
		public string Type {
			get { return s_Type; }
			set { s_Type = value; }
		}
		/// <summary>
		/// The parameter value
		/// </summary>
		private object o_Value;
	    public object Value {
			get { return o_Value; }
			set { o_Value = value; }
		}
		/// <summary>
		/// The parameter direction. Not used by our PCL DataAccess but is serialised.
		/// </summary>
		private string s_Direction = "Input";
		public Param()
		{
		}

		/// <summary>
		/// Constructor for using the WebService
		/// </summary>
		/// <param name="Name">Parameter name</param>
		/// <param name="Value">Value to pass to the webservice</param>
		public Param(string Name, object Value = null)
		{
			s_Name = Name;
			o_Value = Value;
			// This form always resets Type and Direction, so it never gives a JSON type. Use the
			// four-argument constructor for that.
			s_Type = "string";
			s_Direction = "Input";
		}

		public string Direction
		{
			get { return s_Direction; }
			set { s_Direction = value; }
		}


		/// <summary>
		/// Constructor for using the WebService
		/// </summary>
		/// <param name="Name">Name of the parameter</param>
		/// <param name="Type">Data type, e.g. "JSON" or "String"</param>
		/// <param name="Value">Value for the parameter, e.g. JSON object or a constant</param>
		/// <param name="Direction">Direction of the parameter. Does nothing since we get data from our Web App Service. Not used by DataAccess.</param>
		public Param(string Name, string Type, object Value, string Direction = "Input")
		{
			s_Name = Name;
			o_Value = Value;
			// Type is stored as given, so passing null replaces the "string" default with null.
			s_Type = Type;
			s_Direction = Direction;
		}
	}
}
