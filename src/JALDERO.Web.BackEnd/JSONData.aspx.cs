/*
 * Declares a holder of three strings (table, key field, key value) and a page class deriving from
 * BasePage whose load handler is empty.
 */
using System;

using JALDERO.Common;
using JALDERO.Bussiness;
using JALDERO.DBModule;
using JALDERO.Bussiness.Sys;
namespace JALDERO.Web.BackEnd
{
	/// <summary>
	/// Each property stores and returns its backing field with no checks, so null or empty strings
	/// pass through unchanged.
	/// </summary>
	class json_data
	{
		public json_data()
		{


		}
		private string _table;
		public string table
		{
			set { _table = value; }
			get { return _table; }
		}
		private string _key_field;
		public string key_field
		{
			set { _key_field = value; }
			get { return _key_field; }
		}
		private string _key_value;
		public string key_value
		{
			set { _key_value = value; }
			get { return _key_value; }
		}
	}
	public partial class JSONData : BasePage
	{
		protected void Page_Load(object sender, EventArgs e)
		{


		}
	}
}
