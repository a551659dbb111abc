/*
 * Builds stored procedure commands whose parameters are filled from a NameValueCollection of
 * request values. One static path asks SQL Server for the parameter list and converts each value
 * by its mapped CLR type. The instance paths instead stream an XML file, named once in the
 * constructor, that lists database, sproc and param elements with type, direction and optional
 * size attributes, and build a SqlCommand or an OleDbCommand from it. Commands from the XML paths
 * carry no connection, so the caller attaches one before executing.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient; 
using System.IO;
using System.Xml;
using System.Collections.Specialized; 


namespace fenritro 
{
	public class SPGenerator 
	{
		private string _configPath; 
		public SPGenerator(string configPath)
		{ 
			// A null path is refused here so the XML readers below always have a file to open.
			if(configPath == null) {throw new Exception("Stored Proc Config Path not specified");}
			_configPath = configPath; 
		}
		
		/// <summary>
		/// Opens the given connection to derive the parameters and closes it again in the finally
		/// block, even if derivation or a conversion throws; the returned command still references
		/// the connection, now closed.
		/// </summary>
		public static SqlCommand  GenerateSQLAutomatic(System.Data.SqlClient.SqlConnection con, string strProcName,NameValueCollection nameValuePairs)
		{ 
			SqlCommand cmd = new System.Data.SqlClient.SqlCommand(strProcName,con);
			cmd.CommandType=CommandType.StoredProcedure;
			try
			{ 
				con.Open();
				// Derived names carry the leading @, so keys in nameValuePairs must include it,
				// for example "@id".
				SqlCommandBuilder.DeriveParameters(cmd);
				foreach(SqlParameter sqlParm in cmd.Parameters)
				{ 
					// Every derived parameter except the return value gets a value, output
					// parameters included.
					if(sqlParm.ParameterName !="@RETURN_VALUE")
					{ 
						Type paramDatatype;
						// The CLR type chosen from the parameter's SqlDbType decides which
						// conversion branch below runs.
						paramDatatype = TypeMapping.Mapping[sqlParm.SqlDbType];
						// In each branch an empty or missing value gets a default: strings get "",
						// Guids Guid.Empty, dates the current time, binary an empty array and all
						// other types 0; present values are parsed, with Convert.ChangeType for
						// the remaining types.
						if(paramDatatype == typeof(System.String))
						{ 
							if(nameValuePairs.Get(sqlParm.ParameterName) == "" || nameValuePairs.Get(sqlParm.ParameterName) ==  null) { sqlParm.Value = "";} else { sqlParm.Value = nameValuePairs.Get(sqlParm.ParameterName);  }
						} else if(paramDatatype == typeof(System.Guid)) { if(nameValuePairs.Get(sqlParm.ParameterName) == "" || nameValuePairs.Get(sqlParm.ParameterName) ==  null) {sqlParm.Value = System.Guid.Empty;} else { sqlParm.Value = new System.Guid(nameValuePairs.Get(sqlParm.ParameterName)); }
						} else if(paramDatatype == typeof(System.DateTime))
						{ 
							// DateTime.Parse reads the text with the current culture, so
							// "01/02/2024" can mean January or February depending on the server.
							if(nameValuePairs.Get(sqlParm.ParameterName) == "" || nameValuePairs.Get(sqlParm.ParameterName) ==  null) {sqlParm.Value = System.DateTime.Now;} else { sqlParm.Value = System.DateTime.Parse(nameValuePairs.Get(sqlParm.ParameterName)); }
						} else if(paramDatatype == typeof(System.Byte[]))
						{
							// Binary values travel as Base64 text; invalid Base64 throws a
							// FormatException.
							if(nameValuePairs.Get(sqlParm.ParameterName) == "" || nameValuePairs.Get(sqlParm.ParameterName) ==  null) { sqlParm.Value = new byte[0]; } else { sqlParm.Value = Convert.FromBase64String(nameValuePairs.Get(sqlParm.ParameterName)); }
						} else { if(nameValuePairs.Get(sqlParm.ParameterName) == "" || nameValuePairs.Get(sqlParm.ParameterName) ==  null) {sqlParm.Value = 0;  } else { sqlParm.Value = Convert.ChangeType(nameValuePairs.Get(sqlParm.ParameterName), paramDatatype);  }
						}
					} 
				}  
			} 
			finally 
			{con.Close();
			}
			return cmd; 
		}
		/// <summary>
		/// Reads the XML forward only, keeping two flags that turn on once the named database and
		/// then the named sproc have been seen and are never turned off.
		/// </summary>
		public SqlCommand  GenerateSQLCommandandParams(string dbName,string sprocName,NameValueCollection nameValuePairs)
		{
			XmlTextReader xTextReader = null; 
			bool blnDB = false; 
			bool blnSproc = false; 
			try 
			{
				bool blnIn; 
				string thisPName;   
				string thisPValue;   
				string strDbType; 
				string strDirection; 
				SqlParameter thisParm; 
				SqlDbType paramType; 
				
				SqlCommand sqlCmd = new SqlCommand(); 
				sqlCmd.CommandText = sprocName; 
				sqlCmd.CommandType = CommandType.StoredProcedure; 
				xTextReader = new XmlTextReader(this._configPath);
				// With no resolver, external DTDs and entities referenced by the file are not
				// fetched.
				xTextReader.XmlResolver = null;
				object dbTag = xTextReader.NameTable.Add("database"); 
				object spTag = xTextReader.NameTable.Add("sproc");
				object paramTag = xTextReader.NameTable.Add("param");
				
				while(xTextReader.Read()) 
				{ 
					if(xTextReader.NodeType == XmlNodeType.Element) 
					{
						if(xTextReader.Name.Equals(dbTag)) 
						{
							// Database names match regardless of case; every database element
							// needs a name attribute because ToUpper is called on it.
							if(xTextReader.GetAttribute("name").ToUpper() == dbName.ToUpper()) { blnDB = true; }
						}  
						if((blnDB) && (xTextReader.Name.Equals(spTag))) 
						{
							if(xTextReader.GetAttribute("name").ToLower() == sprocName.ToLower()) { blnSproc = true; }																	
						}  
						if((blnSproc) && (xTextReader.Name.Equals(paramTag)))
						{
							thisPName = xTextReader.GetAttribute("name");
							thisPValue = nameValuePairs.Get(thisPName);
							strDbType =  xTextReader.GetAttribute("SqlDbType"); 
							strDirection = xTextReader.GetAttribute("direction");
							
							// Only ReturnValue and Output, in any case, count as non-input; Input
							// and InputOutput parameters both receive values.
							if((strDirection.ToLower() == "returnvalue") || (strDirection.ToLower() == "output"))
							{
								blnIn = false;
							} else {
								blnIn = true;
							} 
				
							// An input the caller left out gets "0" for numeric types and "" for
							// character types; other types stay null.
							if((blnIn) && (thisPValue == null))
							{
								
								if(strDbType.Equals("Int")) {thisPValue = "0";} 
								if(strDbType.Equals("Decimal")) {thisPValue = "0";}
								if(strDbType.Equals("Float")) {thisPValue = "0";}
								if(strDbType.Equals("Real")) {thisPValue = "0";}
								if(strDbType.Equals("NVarChar")) {thisPValue = "";}
								if(strDbType.Equals("VarChar")) {thisPValue = "";} 
								if(strDbType.Equals("Char")) {thisPValue = "";} 
								if(strDbType.Equals("NChar")) {thisPValue = "";}
							}
								// The SqlDbType attribute must be an enum name such as "NVarChar",
								// otherwise the converter throws.
								paramType = (SqlDbType)TypeDescriptor.GetConverter(typeof(SqlDbType)).ConvertFromString(strDbType);
								
								thisParm = new SqlParameter(thisPName,paramType); 
							
								thisParm.Direction = (ParameterDirection)TypeDescriptor.GetConverter(typeof(ParameterDirection)).ConvertFromString(strDirection); 
							// Output and return parameters are left without a value for the server
							// to fill.
							if(blnIn) { thisParm.Value = thisPValue; }
							if(xTextReader.GetAttribute("size") != null)
							{ 
								thisParm.Size = Int32.Parse(xTextReader.GetAttribute("size")); 
								if((blnIn) && (thisPValue != null))
								{
									// Input text is cut to the declared size: with size 5,
									// "abcdefgh" becomes "abcde", while "abc" stays unchanged.
									string tmpParam = thisPValue.Substring(0,Math.Min(thisPValue.Length,thisParm.Size));
									thisParm.Value = tmpParam; 
								}
							}
							sqlCmd.Parameters.Add(thisParm); 
						
						} 		
					} 		
					if(xTextReader.NodeType == XmlNodeType.EndElement) 
					{ 
						if((blnSproc) && (xTextReader.Name.Equals(spTag)))
						{
							// Leaving at the closing sproc tag keeps parameters of later
							// procedures off the command.
							break;//no need to continue if we have found the proc we looked for

						} 
					}  
				} 
				// If the database or sproc is never found, the command comes back with no
				// parameters.
				return sqlCmd; 
			}
			finally 
			{
				xTextReader.Close(); 
			} 


		}

		/// <summary>
		/// Works like the SqlCommand builder but matches the database name case-sensitively, reads
		/// types from the OleDbType attribute, and does not truncate values to the size.
		/// </summary>
		public OleDbCommand  GenerateOleDbCommandandParams(string dbName,string sprocName,NameValueCollection nameValuePairs)
		{
			XmlTextReader xTextReader = null; 
			bool blnDB = false; 
			bool blnSproc = false; 
			try 
			{
				bool blnIn; 
				string thisPName;   
				string thisPValue;   
				string strDbType; 
				string strDirection; 
				OleDbParameter thisParm; 
				OleDbType paramType; 
			
				OleDbCommand oleDbCmd = new OleDbCommand(); 
				oleDbCmd.CommandText = sprocName; 
				oleDbCmd.CommandType = CommandType.StoredProcedure; 
				
				xTextReader = new XmlTextReader(this._configPath);
				xTextReader.XmlResolver = null;
				object dbTag = xTextReader.NameTable.Add("database"); 
				object spTag = xTextReader.NameTable.Add("sproc");
				object paramTag = xTextReader.NameTable.Add("param");

				while(xTextReader.Read()) 
				{ 
					if(xTextReader.NodeType == XmlNodeType.Element) 
					{
						if(xTextReader.Name.Equals(dbTag)) 
						{
							if(xTextReader.GetAttribute("name") == dbName) { blnDB = true; }
						}  
						if((blnDB) && (xTextReader.Name.Equals(spTag))) 
						{
							if(xTextReader.GetAttribute("name").ToLower() == sprocName.ToLower()) { blnSproc = true; }										
						}  
						if((blnSproc) && (xTextReader.Name.Equals(paramTag)))
						{
							thisPName = xTextReader.GetAttribute("name");
							thisPValue = nameValuePairs.Get(thisPName);
							strDbType =  xTextReader.GetAttribute("OleDbType"); 
							strDirection = xTextReader.GetAttribute("direction");
							
							if((strDirection.ToLower() == "returnvalue") || (strDirection.ToLower() == "output"))
							{
								blnIn = false;
							} else {
								blnIn = true;
							} 
				
							if((blnIn) && (thisPValue == null))
							{
								
								// Defaults use OleDb names: Double and Single for floating point,
								// VarWChar and WChar for Unicode text.
								if(strDbType.Equals("Int")) {thisPValue = "0";} 
								if(strDbType.Equals("Decimal")) {thisPValue = "0";}
								if(strDbType.Equals("Double")) {thisPValue = "0";}
								if(strDbType.Equals("Single")) {thisPValue = "0";}
								if(strDbType.Equals("VarWChar")) {thisPValue = "";}
								if(strDbType.Equals("VarChar")) {thisPValue = "";} 
								if(strDbType.Equals("Char")) {thisPValue = "";} 
								if(strDbType.Equals("WChar")) {thisPValue = "";}
							}
								paramType = (OleDbType)TypeDescriptor.GetConverter(typeof(OleDbType)).ConvertFromString(xTextReader.GetAttribute("OleDbType"));
								
								thisParm = new OleDbParameter(thisPName, paramType); 
							
								thisParm.Direction = (ParameterDirection)TypeDescriptor.GetConverter(typeof(ParameterDirection)).ConvertFromString(strDirection); 
							if(blnIn) { thisParm.Value = thisPValue; }
							if(xTextReader.GetAttribute("size") != null)
							{ 
								// Size is set on the parameter only; the value keeps its full
								// length.
								thisParm.Size = Int32.Parse(xTextReader.GetAttribute("size")); 
							}
							oleDbCmd.Parameters.Add(thisParm); 

						} 		
					} 		
					if(xTextReader.NodeType == XmlNodeType.EndElement) 
					{ 
						if((blnSproc) && (xTextReader.Name.Equals(spTag)))
						{
							break;//no need to continue if we have found the proc we looked for

						} 
					}  
				} 
				// An unmatched database or sproc again yields a command with no parameters.
				return oleDbCmd; 
			}
			finally 
			{
				xTextReader.Close(); 
			} 


		}
	}
}
