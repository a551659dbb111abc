/*
 * Builds ADO.NET stored-procedure commands whose parameter values come from a name/value
 * collection of strings. The static path asks SQL Server for the procedure's parameters over an
 * open connection and converts each supplied string to a mapped CLR type. The instance paths
 * instead read parameter definitions from the XML file given to the constructor. They scan it
 * forward: a matching database element enables matching a sproc element, whose param elements
 * become parameters until that sproc closes. Commands from the XML paths come back with no
 * connection assigned.
 */
using System;
using System.Collections.Specialized;
using System.Xml;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Web;

namespace FenriTro{
	public class SPGenerator{

		/// <summary>
		/// Each Generate call opens its own reader on this path, so the file is read again on every
		/// call.
		/// </summary>
		private string _configPath;
		
		public SPGenerator(string configPath){

			// Only null is rejected here, and the path is not checked until a reader opens it.
			if (configPath == null){
				throw new Exception("Stored Proc Config Path not specified");
			}
			_configPath = configPath;
		}

		/// <summary>
		/// The connection is opened only to derive the parameters and is closed in the finally
		/// block, even on failure. The caller gets a command bound to a closed connection and must
		/// open it before executing.
		/// </summary>
		public static SqlCommand GenerateSqlAutomatic(SqlConnection con, string strProcName, NameValueCollection nameValuePairs) {
			SqlCommand sc = new SqlCommand (strProcName, con);
			sc.CommandType = CommandType.StoredProcedure;


			try {
				con.Open ();

				// DeriveParameters queries the server for the procedure's parameter list, which is
				// why the connection must be open and CommandType set first.
				SqlCommandBuilder.DeriveParameters (sc);

				foreach (SqlParameter p in sc.Parameters) {

					// The return value gets no value here. Output parameters are not skipped and
					// receive values like inputs.
					if (!(p.ParameterName.Equals("@RETURN_VALUE"))) {
						// A missing key gives an empty string whatever the parameter's type. For
						// example, an int parameter that was not posted gets "" rather than 0. The
						// typed defaults below apply only to keys that are present with empty
						// values.
						if (nameValuePairs.Get(p.ParameterName) == null) {
							p.Value="";
						}
						else {
							// The SqlDbType is mapped to a CLR type, and that type picks the
							// conversion branch below.
							Type myType = TypeMapping.Mapping[p.SqlDbType];

							if ( myType == typeof(string)) {
								if (nameValuePairs.Get(p.ParameterName).Length == 0 || nameValuePairs.Get(p.ParameterName) == null) {
									p.Value="";
								}
								else {
									p.Value = nameValuePairs.Get(p.ParameterName);
								}
							}
							else if (myType == typeof(System.Guid)) {
								if (nameValuePairs.Get(p.ParameterName).Length==0 || nameValuePairs.Get(p.ParameterName)==null) {
									p.Value = Guid.Empty;
								}
								else {
									p.Value = new Guid(nameValuePairs.Get(p.ParameterName));
								}
							}
							else if (myType == typeof(System.DateTime)) {
								if (nameValuePairs.Get(p.ParameterName).Length==0 || nameValuePairs.Get(p.ParameterName)==null) {
									// An empty date is filled with the current local time rather
									// than left null.
									p.Value = DateTime.Now;
								}
								else {
									// DateTime.Parse uses the current culture. Unparseable text
									// throws, and the finally block still closes the connection.
									p.Value = DateTime.Parse(nameValuePairs.Get(p.ParameterName));
								}
							}
							else if (myType == typeof(System.Byte[])) {
								if (nameValuePairs.Get(p.ParameterName).Length==0 || nameValuePairs.Get(p.ParameterName)==null) {
									p.Value = new byte[0];
								}
								else {
									// Binary values are posted as base64 text.
									p.Value = Convert.FromBase64String(nameValuePairs.Get(p.ParameterName));
								}
							}
							else {
								if (nameValuePairs.Get(p.ParameterName).Length==0 || nameValuePairs.Get(p.ParameterName)==null) {
									// An empty value for any other mapped type becomes a boxed int
									// 0.
									p.Value = 0;
								}
								else {
									// Every type not handled above is converted to its mapped
									// type, e.g. "72.5" to a decimal or "True" to a bool.
									p.Value = Convert.ChangeType(nameValuePairs.Get(p.ParameterName), myType);
								}
							}
						}
					}
				}
			}
			finally {
				con.Close();
			}
			return sc;
		}

		/// <summary>
		/// The database name is compared case-insensitively through ToUpper, and the procedure name
		/// through ToLower. If nothing matches, the command has no parameters.
		/// </summary>
		public SqlCommand GenerateSqlCommandandParams(string dbName, string sprocName, NameValueCollection nameValuePairs) {

			bool processDatabase=false;
			bool processSproc=false;

			XmlTextReader r = null;

			try	{
				SqlCommand cmd = new SqlCommand();

				cmd.CommandText = sprocName;

				cmd.CommandType = CommandType.StoredProcedure;

				r = new XmlTextReader(_configPath);
				// With no resolver, external resources such as DTDs and entities referenced by the
				// file are not fetched.
				r.XmlResolver = null;

				object DBTag = r.NameTable.Add("database");
				object SPTag = r.NameTable.Add("sproc");
				object paramTag = r.NameTable.Add("param");
			
				//read the file					
				while(r.Read()) {
					if (r.NodeType == XmlNodeType.Element) {
						// Each database element reached must carry a name attribute, or ToUpper is
						// called on null.
						if (r.Name.Equals(DBTag) && r.GetAttribute("name").ToUpper() == dbName.ToUpper())
							processDatabase=true;

						if (processDatabase && r.Name.Equals(SPTag) && r.GetAttribute("name").ToLower()==sprocName.ToLower())
							processSproc=true;

						if (processSproc && r.Name.Equals(paramTag)) {
							string paramName = r.GetAttribute("name");	
							string paramVal = nameValuePairs.Get(paramName);
							string paramSqlDBType = r.GetAttribute("SqlDbType");

							bool bInput;
							string direction=r.GetAttribute("direction");
							// Any direction other than ReturnValue or Output, such as Input or
							// InputOutput, counts as input, and the attribute is required.
							if (direction.ToLower()=="returnvalue" || direction.ToLower()=="output") {
								bInput = false;
							}
							else {
								bInput = true;
							}
						
							// Defaults are set only for these exact, case-sensitive type names. A
							// type of "Bit", or "int" in lowercase, keeps a null value.
							if (bInput && paramVal == null) {
								//not posted -- check type and set to default!
								if (paramSqlDBType.Equals("Int"))
									paramVal = "0";

								if (paramSqlDBType.Equals("Decimal"))
									paramVal = "0";

								if (paramSqlDBType.Equals("Float"))
									paramVal = "0";

								if (paramSqlDBType.Equals("Real"))
									paramVal = "0";	

								if (paramSqlDBType.Equals("NVarChar"))
									paramVal = "";	

								if (paramSqlDBType.Equals("VarChar"))
									paramVal = "";	

								if (paramSqlDBType.Equals("Char"))
									paramVal = "";	

								if (paramSqlDBType.Equals("NChar"))
									paramVal = "";	
							}

							//convert from string into enum
							SqlDbType currType = (SqlDbType)TypeDescriptor.GetConverter(typeof(SqlDbType)).ConvertFromString(paramSqlDBType);										
							// The SqlDbType attribute text is turned into the enum by name, for
							// example "NVarChar". An unknown name throws.
							SqlParameter currParam = new SqlParameter(paramName, currType);
							currParam.Direction = (ParameterDirection)TypeDescriptor.GetConverter(typeof(ParameterDirection)).ConvertFromString(direction);

							if (bInput) 
								currParam.Value=paramVal;

							if (r.GetAttribute("size")!=null) {
								// Truncation applies to any input that has a size, not only
								// strings. With size 4, "abcdefgh" becomes "abcd" and "123456"
								// becomes "1234".
								currParam.Size = int.Parse(r.GetAttribute("size"));

								if (bInput && paramVal != null) {
									//make sure length of data is limited
									string strVal = paramVal.Substring(0, Math.Min (paramVal.Length, currParam.Size));
									currParam.Value = strVal;
								}
							}
							cmd.Parameters.Add(currParam);
						}
					}	
					if (r.NodeType == XmlNodeType.EndElement) {
						// Stopping at the matched sproc's end tag keeps param elements of later
						// procedures out of the command.
						if (processSproc && r.Name.Equals(SPTag)) {
							break;
						}
					}
				}
				return cmd;
			}
			finally {
				r.Close();
			}
		}
		
		/// <summary>
		/// Unlike the SQL variant, the database name must match exactly, including case, and values
		/// are never truncated to the size.
		/// </summary>
		public OleDbCommand GenerateOleDbCommandandParams(string dbName, string sprocName, NameValueCollection nameValuePairs) {

			bool processDatabase=false;
			bool processSproc=false;

			XmlTextReader r = null;

			try	{
				OleDbCommand cmd = new OleDbCommand();

				cmd.CommandText = sprocName;

				cmd.CommandType = CommandType.StoredProcedure;

				r = new XmlTextReader(_configPath);
				r.XmlResolver = null;

				object DBTag = r.NameTable.Add("database");
				object SPTag = r.NameTable.Add("sproc");
				object paramTag = r.NameTable.Add("param");
			
				//read the file					
				while(r.Read()) {
					if (r.NodeType == XmlNodeType.Element) {
						if (r.Name.Equals(DBTag) && r.GetAttribute("name")==dbName)
							processDatabase=true;

						if (processDatabase && r.Name.Equals(SPTag) && r.GetAttribute("name").ToLower()==sprocName.ToLower())
							processSproc=true;

						if (processSproc && r.Name.Equals(paramTag)) {
							string paramName = r.GetAttribute("name");	
							string paramVal = nameValuePairs.Get(paramName);
							string paramOleDBType = r.GetAttribute("OleDbType");

							bool bInput;
							string direction=r.GetAttribute("direction");
							if (direction.ToLower()=="returnvalue" || direction.ToLower()=="output") {
								bInput = false;
							}
							else {
								bInput = true;
							}
						
							if (bInput && paramVal == null) {
								//not posted -- check type and set to default!
								if (paramOleDBType.Equals("Int"))
									paramVal = "0";

								if (paramOleDBType.Equals("Decimal"))
									paramVal = "0";

								if (paramOleDBType.Equals("Double"))
									paramVal = "0";

								if (paramOleDBType.Equals("Single"))
									paramVal = "0";	

								if (paramOleDBType.Equals("VarWChar"))
									paramVal = "";	

								if (paramOleDBType.Equals("VarChar"))
									paramVal = "";	

								if (paramOleDBType.Equals("Char"))
									paramVal = "";	

								if (paramOleDBType.Equals("WChar"))
									paramVal = "";	
							}
							{
								//convert from string into enum
								OleDbType currType = (OleDbType)TypeDescriptor.GetConverter(typeof(OleDbType)).ConvertFromString(r.GetAttribute("OleDbType"));										
								OleDbParameter currParam = new OleDbParameter(paramName, currType);
								currParam.Direction = (ParameterDirection)TypeDescriptor.GetConverter(typeof(ParameterDirection)).ConvertFromString(direction);
								if (bInput)
									currParam.Value=paramVal;

								if (r.GetAttribute("size")!=null)
									currParam.Size = int.Parse(r.GetAttribute("size"));

								cmd.Parameters.Add(currParam);
							}
						}
					}
					if (r.NodeType == XmlNodeType.EndElement) {
						if (processSproc && r.Name.Equals(SPTag)) {
							break;
						}
					}
				}
				return cmd;
			}
			finally {
				r.Close();
			}
		}
	}
}
