/*
 * Keeps a per-user XML context document and drives page flow for a web application built from XML
 * configuration. The constructor builds the context with creation info and empty lists for pages,
 * savepoints and custom data, and storeState adds or replaces named entries in those lists.
 * fillTable turns a page's configured rows and cells from the session's PageControls document into
 * a server Table of loaded user controls. ClickAction and jumpPath save the current page's values
 * into the context and pick the next page from the application's userPaths document.
 * executeSavePoint gathers input values from the session or from saved page items, runs a
 * configured stored procedure and returns an XML result or error string.
 */
using System;
using System.Collections;
using System.Data; 
using System.Data.SqlClient;
using System.Diagnostics;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls; 
using System.Web.UI.HtmlControls; 
using System.Configuration; 
using System.Xml;
using System.Collections.Specialized;
using System.Security.Cryptography;

using fenritro;

namespace fenritro
{
	/// <summary>
	// Deberá disponer de los métodos necesarios para poder cargar, guardar y rescatar el contexto     
	/// </summary>
	public partial class SessionTransit
	{
		 

		/// <summary>
		/// Context document shared by every method here; its root holds generalInfo, pagesList,
		/// savepointsList and customdataList, and executeSavePoint and prefillControl read page
		/// items back from it.
		/// </summary>
		public XmlDocument MCContext;
		/// <summary>
		/// Creation date and time are captured once in the constructor, in the server's long date
		/// and time formats.
		/// </summary>
		private string strCurDate;
		private string strCurTime;

		/// <summary>
		/// Application and session state are taken from the current HTTP context when the object is
		/// built, so it must be created during a request that has session state.
		/// </summary>
		System.Web.HttpApplicationState appObject;
		System.Web.SessionState.HttpSessionState sessionObject;
		/// <summary>
		/// Main page object, set by JumpPage and ClickAction from the session's currentMainPage
		/// entry; jumpPath with saveCurPage "Y" uses it without setting it, so one of those must
		/// have run first.
		/// </summary>
		displayCentral dispCent;
		/// <summary>
		/// Name of the page chosen by the last path step; it is also written to the session's
		/// CurrentPage entry.
		/// </summary>
		private string strNextPage;
		/// <summary>
		/// Name of the last page whose doBeforeDisplay ran, so fillTable runs that hook once per
		/// change of page rather than on each rebuild of the same page.
		/// </summary>
		private string strLastPageDoBeforeDisplay;

		/// <summary>
		/// Passed by ref to getPageXML and then handed to validatePageBeforeSavePoints, so the
		/// validator sees whatever the last page read left in it.
		/// </summary>
		private System.Collections.Hashtable lastInputParameters;
		/// <summary>
		/// Unboxing the user_sessions application entry to int throws if that entry is missing or
		/// is not an int, so the application must set it before any instance is created.
		/// </summary>
		public SessionTransit()
		{
			appObject = System.Web.HttpContext.Current.Application;

			sessionObject = System.Web.HttpContext.Current.Session; 
			strLastPageDoBeforeDisplay = "";

			 lastInputParameters = new Hashtable();

			
			strCurDate =  DateTime.Now.ToLongDateString();
			strCurTime = DateTime.Now.ToLongTimeString();

			String MCContextString;
			MCContextString = "<context><generalInfo><contextCreationDate>";
			MCContextString = MCContextString + strCurDate;
			MCContextString = MCContextString + "</contextCreationDate>";
			MCContextString = MCContextString + "<contextCreationTime>";
			MCContextString = MCContextString + strCurTime;
			MCContextString = MCContextString + "</contextCreationTime>";
			MCContextString = MCContextString + "<simultaneousUsers>";
			MCContextString = MCContextString + ((int)appObject["user_sessions"]).ToString();
			MCContextString = MCContextString + "</simultaneousUsers>";
			// LastUpdateTime starts empty and is overwritten on each storeState call, whatever the
			// store type.
			MCContextString = MCContextString + "<LastUpdateTime></LastUpdateTime>";
			MCContextString = MCContextString + "</generalInfo>";
			MCContextString = MCContextString + "<pagesList></pagesList>";
			MCContextString = MCContextString + "<savepointsList></savepointsList>";
			MCContextString = MCContextString + "<customdataList></customdataList>";
			MCContextString = MCContextString + "</context>";
			MCContext = new XmlDocument();
			MCContext.LoadXml(MCContextString);


		}

		/// <summary>
		/// Adds or replaces one named entry in the list chosen by strStoreType ("page", "savepoint"
		/// or "customdata"); any other value only updates LastUpdateTime. The list is rebuilt as a
		/// string with the new entry first, followed by the OuterXml of each existing entry of that
		/// kind with a different name. Storing "A" into a list holding A and B therefore yields the
		/// new A, then B. strXml is inserted as markup, so it must be well-formed XML or the
		/// InnerXml assignment throws.
		/// </summary>
		public void storeState(string strNameAttribute, string strXml, String strStoreType)
		{
			XmlNodeList nodelistTmp;
			XmlNode pagesListNode;
			
			XmlNodeList nodelistTmp2;
			XmlNode SavePointListNode2;

			String strPageTemp, strPageTempComplete, strSavepointTempComplete, strCustomDataStateTempComplete;

			strPageTemp = "";

			strPageTempComplete = "";
			strSavepointTempComplete = "";
			strCustomDataStateTempComplete = "";

			DateTime actualTime;
			
			SavePointListNode2 = MCContext.DocumentElement.SelectSingleNode("//LastUpdateTime");
			SavePointListNode2.InnerText = DateTime.Now.ToLongTimeString();

			// One timestamp serves as the insertDate of whichever entry is written; version is
			// always written as 0.
			actualTime= System.DateTime.Now;
			if (strStoreType.Equals("page"))
			{
				strPageTemp = "<page name='" + strNameAttribute + "' version='0'>";
				strPageTemp = strPageTemp + "<insertDate>" + actualTime.ToString() + "</insertDate>";
				strPageTemp = strPageTemp + strXml;
				strPageTemp = strPageTemp + "</page>";

				pagesListNode = MCContext.DocumentElement.SelectSingleNode("pagesList");
				// Selects the existing entries whose name differs; the old entry with the same
				// name is dropped because it is not copied into the rebuilt list.
				nodelistTmp = pagesListNode.SelectNodes("//page[@name!='" + strNameAttribute + "']");

				strPageTempComplete = strPageTempComplete + strPageTemp;
				for( int k = 0; k < nodelistTmp.Count; k++)
				{
					strPageTempComplete = strPageTempComplete + nodelistTmp.Item(k).OuterXml;
				}

				// Assigning InnerXml replaces the whole list with the rebuilt string.
				MCContext.DocumentElement.SelectSingleNode("pagesList").InnerXml = strPageTempComplete;
			}
			if (strStoreType.Equals("savepoint"))
			{
				strPageTemp = "<savepoint name='" + strNameAttribute + "' version='0'>";
				strPageTemp = strPageTemp + "<insertDate>" + actualTime.ToString() + "</insertDate>";
				// Savepoint and custom data payloads are wrapped in a text element, unlike pages,
				// whose XML goes directly under the page element.
				strPageTemp = strPageTemp + "<text>" + strXml + "</text>";
				strPageTemp = strPageTemp + "</savepoint>";
				
				SavePointListNode2 = MCContext.DocumentElement.SelectSingleNode("savepointsList");
				nodelistTmp2 = SavePointListNode2.SelectNodes("//savepoint[@name!='" + strNameAttribute + "']");

				strSavepointTempComplete = strSavepointTempComplete + strPageTemp;
				for( int k = 0; k < nodelistTmp2.Count; k++)
				{
					strSavepointTempComplete = strSavepointTempComplete + nodelistTmp2.Item(k).OuterXml;
				}
				MCContext.DocumentElement.SelectSingleNode("savepointsList").InnerXml = strSavepointTempComplete;
			}
			if (strStoreType.Equals("customdata"))
			{
				strPageTemp = "<customData name='" + strNameAttribute + "' version='0'>";
				strPageTemp = strPageTemp + "<insertDate>" + actualTime.ToString() + "</insertDate>";
				strPageTemp = strPageTemp + "<text>" + strXml + "</text>";
				strPageTemp = strPageTemp + "</customData>";
				SavePointListNode2 = MCContext.DocumentElement.SelectSingleNode("customdataList");
				nodelistTmp2 = SavePointListNode2.SelectNodes("//customData[@name!='" + strNameAttribute + "']");
				strCustomDataStateTempComplete = strCustomDataStateTempComplete + strPageTemp;
				for( int k = 0; k < nodelistTmp2.Count; k++)
				{
					strCustomDataStateTempComplete = strCustomDataStateTempComplete + nodelistTmp2.Item(k).OuterXml;
				}
				MCContext.DocumentElement.SelectSingleNode("customdataList").InnerXml = strCustomDataStateTempComplete;
			}

		}

		/// <summary>
		/// Moves to the first page of the named path in userPaths. With saveCurPage equal to "Y" it
		/// first stores the current page's values under its session name and lets the action
		/// classes react through doAfterContextSave; any other value skips the save. If the path or
		/// its first page is missing, CurrentPage is left unchanged.
		/// </summary>
		public void jumpPath(string pathName, string saveCurPage)
		{
			string strCurPage, strCurPageXml;
			ActionClassContainer actionContainer;
			if (saveCurPage.Equals("Y"))
			{
				strCurPage =  (string) sessionObject["CurrentPage"];
				strCurPageXml = dispCent.getPageXML(ref lastInputParameters);
				storeState(strCurPage, strCurPageXml, "page");
			
				actionContainer = (ActionClassContainer)appObject["ActionClasses"];

				actionContainer.doAfterContextSave(strCurPage, MCContext.OuterXml);
			}

			XmlDocument loTempDocument = (XmlDocument)appObject["userPaths"];
			XmlNode loNode = loTempDocument.DocumentElement;
			XmlNode loPathNode = loNode.SelectSingleNode("//Path[@Name='" + pathName + "']/Page[1]");

			
			if ( loPathNode != null)
			{
				this.strNextPage = loPathNode.Attributes["Name"].InnerText;
				
				sessionObject["CurrentPage"] = this.strNextPage;
				
			}
		}

		/// <summary>
		/// Builds table1 from the Page element named strPN in the session's PageControls document:
		/// one TableRow per tr under PlaceHolderArray and one TableCell per td, loading the user
		/// control named in the td's name element from APP_USERCONTROLS_FOLDER. Each loaded
		/// control's placeholder is also added to h under the control name. The page element must
		/// exist and have a PlaceHolderArray child, otherwise the attribute or row lookups
		/// dereference null.
		/// </summary>
		public void fillTable(displayCentral dispCent, ref Table table1, ref PlaceHolder menuPlaceHolder, ref Hashtable h, string strPN)
		{
			// The _page attribute carries the page name on the table, as addPageAttribute does for
			// buttons.
			table1.Attributes.Add("_page", strPN);

			string userControlsFolder = System.Configuration.ConfigurationSettings.AppSettings["APP_USERCONTROLS_FOLDER"];
			bool prefill = false;
			PlaceHolder phTemp;

			 
			XmlDocument loTempDocument = (XmlDocument)sessionObject["PageControls"];
			XmlNode loNode = loTempDocument.DocumentElement;
			XmlNode loPageXML = loNode.SelectSingleNode("//Page[@Name='" + strPN + "']"); 
			XmlNode loPageAttrNode;
			XmlAttribute action = loPageXML.Attributes["action"];
			// The action class is instantiated and doBeforeDisplay runs only when this page
			// differs from the last one handled.
			if (action != null && this.strLastPageDoBeforeDisplay != strPN)
			{
				string actionClassName = action.InnerText;
				ActionClassContainer actionContainer;
				actionContainer = (ActionClassContainer)appObject["ActionClasses"];	
				actionContainer.instantiateActionClass(actionClassName, strPN);
				actionContainer.doBeforeDisplay(strPN, MCContext.OuterXml);
				this.strLastPageDoBeforeDisplay = strPN;
			}
			// check weather back button will appear or not
			sessionObject["BackButton"] = "YES";
			// The checks are exact and case-sensitive: only "NO" hides the back button and only
			// "GET" selects GET; any other value, including a missing attribute, gives YES and
			// POST.
			XmlAttribute backButton = loPageXML.Attributes["BackButton"];
			XmlAttribute formMethod = loPageXML.Attributes["FormMethod"];
			if (backButton != null)
			{
				if (backButton.InnerText.Equals("NO"))
				{
					sessionObject["BackButton"] = "NO";
				}
				else
				{
					sessionObject["BackButton"] = "YES";
				}
			} 
			else
			{
				sessionObject["BackButton"] = "YES";
			}

			if (formMethod != null)
			{
				if(formMethod.InnerText.Equals("GET"))
				{
					sessionObject["formMethod"] = "GET";
				}
				else
				{
					sessionObject["formMethod"] = "POST";
				}
			} 
			else
			{
				sessionObject["formMethod"] = "POST";
			}

			// Check weather PageCache should be cleared or not
			sessionObject["ClearPageCache"] = "NO";
			// Only the exact value YES sets ClearPageCache; any other value or no attribute gives
			// NO.
			XmlAttribute clearPageCache = loPageXML.Attributes["ClearPageCache"];
			if (clearPageCache != null)
			{
				if (clearPageCache.InnerText.Equals("YES"))
				{
					sessionObject["ClearPageCache"] = "YES";
				}
				else
				{
					sessionObject["ClearPageCache"] = "NO";
				}
			} 
			else
			{
				sessionObject["ClearPageCache"] ="NO";
			}

			XmlNode loTable = loPageXML.SelectSingleNode("PlaceHolderArray") ;
			loPageAttrNode = loPageXML.SelectSingleNode("@prefill");
			// get title and set it in the session in order to show it in the browser

			XmlNode title = loPageXML.SelectSingleNode("Title");
				
			if (title != null)
			{
				sessionObject["Title"] = title.InnerText;
			}
			else
			{
				sessionObject["Title"] = "FrameControl application";
			}

			if (loPageAttrNode != null)
			{
				// prefill is case-insensitive, so "y" and "Y" both turn it on.
				if (loPageAttrNode.InnerText.ToUpper() == "Y")
				prefill = true;
			}

			 
			XmlNodeList  loRowList ;

			loRowList = loTable.SelectNodes("tr");

			// **** Menu ******

			XmlNode menuNode = loNode.SelectSingleNode("//menuControl");
			

			// The menu name comes from a menuControl element anywhere in the PageControls
			// document, so one menu serves every page; it is added only while the placeholder is
			// empty, so rebuilding does not stack menus.
			if (menuNode != null)
			{

				try
				{

					string strControlNameTemp1 = userControlsFolder + "/" + menuNode.InnerText + ".ascx";
						Control menuControl;
						menuControl = dispCent.LoadControl(strControlNameTemp1);
						if ( !menuPlaceHolder.HasControls())
						{
							menuPlaceHolder.Controls.Add(menuControl);
						}
					

				}
				catch(Exception e)
				{
					// The second assignment replaces the exception message with a fixed hint, so
					// only the hint stays in the session.
					sessionObject["ERROR"] =  e.Message;
					sessionObject["ERROR"] = "The control defined in the node &#0060;menuControl&#0062; does not exist in the folder defined in APP_USERCONTROLS_FOLDER.";
					Console.WriteLine(e.Message);
				}

			}
				
			else 
			{
				// A missing menu node is reported through the session ERROR entry rather than an
				// exception.
				sessionObject["ERROR"] = "Define a node &#0060;menuControl&#0062; in the XML APP_PAGECONTROLS.";
			}

			// **** Menu ******
			//for each row in the table
			
			for (int rowLoop = 0; rowLoop < loRowList.Count; rowLoop++)
			{
				String dbControlName = ""; 
				TableCell cell;

				TableRow row2;
					row2 = new TableRow();		
			
			
				XmlNodeList loTdList = loRowList.Item(rowLoop).SelectNodes("td");

				// for each column in the row
				for (int colLoop = 0; colLoop < loTdList.Count ; colLoop++) 
				{
					// Every td gets a cell, even without a name element, so empty cells keep the
					// column layout.
					cell = new TableCell();
					
					// in case there is a defined control:
					if (loTdList.Item(colLoop).SelectSingleNode("name") != null)
					{
						dbControlName = loTdList.Item(colLoop).SelectSingleNode("name").InnerText;

						// Attribute names match case-insensitively and both height and heigth set
						// the height; unknown attributes and unknown align or valign values are
						// ignored. An unparsable width, span, border or height throws out of
						// fillTable, because this loop is outside the try below.
						XmlAttributeCollection cellAttributes = loTdList.Item(colLoop).Attributes;
						XmlAttribute[] attribs = new XmlAttribute[cellAttributes.Count];
						cellAttributes.CopyTo(attribs,0);

						foreach (XmlAttribute attr in attribs )
						{
							switch (attr.Name.ToLower()) 
							{ 
								case "width":  
									cell.Width = Unit.Parse(attr.Value); 
									break;
								case "colspan":  
									cell.ColumnSpan= int.Parse(attr.Value);
									break;
								case "rowspan":  
									cell.RowSpan= int.Parse(attr.Value);
									break;
								case "border":  
									cell.BorderWidth= Unit.Parse(attr.Value);
									break;
								case "height":
								case "heigth":  
									cell.Height = Unit.Parse(attr.Value);
									break;
								case "align":  
									switch (attr.Value.ToLower()) 
									{ 
										case "center":  
											cell.HorizontalAlign =  HorizontalAlign.Center;
											break;
										case "justify":  
											cell.HorizontalAlign =  HorizontalAlign.Justify;
											break;
										case "left":  
											cell.HorizontalAlign =  HorizontalAlign.Left;
											break;
										case "right":  
											cell.HorizontalAlign =  HorizontalAlign.Right;
											break;
									}
									break;
								case "valign":  
									switch (attr.Value.ToLower()) 
									{
										case "bottom":  
											cell.VerticalAlign =  VerticalAlign.Bottom;
											break;
										case "middle":  
											cell.VerticalAlign =  VerticalAlign.Middle;
											break;
										case "top":  
											cell.VerticalAlign =  VerticalAlign.Top;
											break;
									}
									break;
								default: 
									break;
							}
						} 
					

						// A name element with empty text leaves the cell empty.
						if (dbControlName != "")
						{
							phTemp = new PlaceHolder();
							try
							{
							string strControlNameTemp = userControlsFolder + "/" + dbControlName + ".ascx";
							Control userControl;
							userControl = dispCent.LoadControl(strControlNameTemp);
							if (prefill)
							{
								// prefillControl and addPageAttribute both walk the loaded
								// control's children, not the control itself, and they run before
								// the ID is set.
								prefillControl(strPN, ref userControl);
							}
							addPageAttribute(strPN, ref userControl);
							userControl.ID = dbControlName;
							phTemp.Controls.Add(userControl);
							// h.Add throws on a duplicate control name and the catch turns that
							// into a trace warning, so a second control with the same name on a
							// page leaves its cell empty.
							h.Add(dbControlName, phTemp);
							cell.Controls.Add((Control)h[dbControlName]);
							}
							catch (Exception e)
							{
								// Load failures only produce a trace warning; the cell is still
								// added, empty.
								dispCent.Trace.Warn("error while loading PageControl.ascx", e.ToString());
							}

						}
					}
				
					// AddAt with colLoop amounts to appending, since cells are added in column
					// order.
					row2.Cells.AddAt(colLoop,cell);


				} // end for each column

				table1.Rows.Add(row2);


			} // end for each row
			//endfor the table
 
		}

		public string executeSavePoint(string strSavePoint)
		{
			String connectionString = System.Configuration.ConfigurationSettings.AppSettings["FENRITRO_DB"];
			NameValueCollection nvcInputParams = new NameValueCollection();
			bool autoParam = false;

			XmlDocument loSavePoints = (XmlDocument)sessionObject["DBSavePoints"];
			
			XmlNode loSavepointNode = loSavePoints.SelectSingleNode("//SavePoint[@Name='" + strSavePoint + "']");
			 
			if (loSavepointNode == null)
			{
				return "<error>Save point " + strSavePoint + " node not existing</error>";
			}

			// With autoParam Y, SPGenerator builds the command from the connection; otherwise it
			// uses the file named by the SprocParametersFile application entry.
			XmlNode loAutoParamNode = loSavePoints.SelectSingleNode("//SavePoint[@Name='" + strSavePoint + "']/@autoParam");
			if (loAutoParamNode != null && loAutoParamNode.InnerText == "Y")
			{
				autoParam = true;
			}

			XmlNode loSavePointProcNode = loSavePoints.SelectSingleNode("//SavePoint[@Name='" + strSavePoint + "']/Procedure");

			if (loSavePointProcNode == null)
			{
				return "<error>Procedure name is not defined in the save point node</error>";
			}

			XmlNodeList loSavePointInParamList = loSavePoints.SelectNodes("//SavePoint[@Name='" + strSavePoint + "']/InputParams/Param/DBControl");

			if (MCContext != null)
			{
				// fill nvcInputParams
				foreach (XmlNode loDBControlNode in loSavePointInParamList)
				{
					int dotIndex = loDBControlNode.InnerText.IndexOf(".");
					string strName, strControl;

					// The value needs a dot that is not its last character: "SESSION.UserId"
					// splits into SESSION and UserId, while "UserId" or "SESSION." is rejected.
					// The first failing parameter ends the method with an error.
					if ((dotIndex == -1) | (dotIndex == (loDBControlNode.InnerText.Length - 1)))
					{
						return "<error>Use a dot before control name</error>";
					}

					// get form
					strControl = loDBControlNode.InnerText.Substring(0, dotIndex);

					// get mc name in db
					strName = loDBControlNode.InnerText.Substring(dotIndex + 1, loDBControlNode.InnerText.Length - dotIndex - 1);

					//if the control is defined on the session
					if (strControl.ToUpper().Equals("SESSION"))
					{
						// obtain the value(it must be defined on the SESSION object)
						Object oAux;
						// The SESSION prefix matches case-insensitively, and the session value
						// must be non-null.
						oAux = sessionObject[strName];
						if (oAux == null)
						{
							return "<error>" + strName + " is not defined in SESSION</error>";
						}

						//fill the param being aware of the data type
						Type tTemp;
						// Only string, int, float and double session values are added; a value of
						// any other type is skipped and the procedure runs without that parameter.
						tTemp = oAux.GetType();

						//look for optional element DBParam(overwrite default param name)
						XmlNode loSavePointDBParamNode = loDBControlNode.ParentNode.SelectSingleNode("DBParam");

						if (loSavePointDBParamNode == null)
						{
							if (tTemp.Equals(System.Type.GetType("System.String")))
							{
								// NameValueCollection.Add with a key already present joins the
								// values with a comma rather than replacing the first one.
								nvcInputParams.Add(strName, (String)oAux);
							}
							if (tTemp.Equals(System.Type.GetType("System.Int32")))
							{
								nvcInputParams.Add(strName, Convert.ToString((int)oAux));
							}
							if (tTemp.Equals(System.Type.GetType("System.Single")))
							{
								nvcInputParams.Add(strName, Convert.ToString((float)oAux));
							}
							if (tTemp.Equals(System.Type.GetType("System.Double")))
							{
								nvcInputParams.Add(strName, Convert.ToString((Double)oAux));
							}
						}
						else
						{
							if (tTemp.Equals(System.Type.GetType("System.String")))
							{
								nvcInputParams.Add(loSavePointDBParamNode.InnerText, (String)oAux);
							}
							if (tTemp.Equals(System.Type.GetType("System.Int32")))
							{
								nvcInputParams.Add(loSavePointDBParamNode.InnerText, Convert.ToString((int)oAux));
							}
							if (tTemp.Equals(System.Type.GetType("System.Single")))
							{
								nvcInputParams.Add(loSavePointDBParamNode.InnerText, Convert.ToString((float)oAux));
							}
							if (tTemp.Equals(System.Type.GetType("System.Double")))
							{
								nvcInputParams.Add(loSavePointDBParamNode.InnerText, Convert.ToString((Double)oAux));
							}
						}
					}
					//if the control is defined on the TABLE
					else
					{
						XmlDocument loTempDocument = (XmlDocument)sessionObject["PageControls"];
						XmlNode loNode = loTempDocument.DocumentElement;
						// The prefix must name a page with a PlaceHolderArray in PageControls, but
						// the value comes from the context, so that page must already have been
						// stored by storeState.
						XmlNode loPageXML = loNode.SelectSingleNode("//Page[@Name='" + strControl + "']/PlaceHolderArray"); 

						if (loPageXML == null)
						{
							return "<error> In " + loDBControlNode.InnerText + " the first parameter should be a page name</error>";
						}

						if (MCContext != null)
						{
							// Exactly one saved item may match: zero or several both return an
							// error.
							XmlNodeList colDBControlsFilter = MCContext.DocumentElement.SelectNodes("//page[@name='" + strControl + "']//item[@dbcontrol='" + strName + "']");

							if (colDBControlsFilter.Count > 1)
							{
								return "<error>dbcontrol " + strName + " has been defined more than one time in the same page</error>";
							}

							if (colDBControlsFilter.Count == 0)
							{
								return "<error>No dbcontrol " + strName + " has been defined</error>";
							}

							if (colDBControlsFilter.Count == 1)
							{
								//look for optional element DBParam(overwrite default param name)
								XmlNode loSavePointDBParamNode = loDBControlNode.ParentNode.SelectSingleNode("DBParam");

								if (loSavePointDBParamNode == null)
								{
									nvcInputParams.Add(strName, colDBControlsFilter.Item(0).InnerText);
								}
								else
								{
									nvcInputParams.Add(loSavePointDBParamNode.InnerText, colDBControlsFilter.Item(0).InnerText);
								}
							}// end if (colDBControlsFilter.Count == 1)
						}// end if (MCContext != null)
					} // end if (session){} else{}
				}
				// end fill nvcInputParams
			}
			else
			{
				return "<error>MCContext document is null</error>";
			}

			// Call StoredProcedure 
			string strProcName;
			strProcName = loSavePointProcNode.InnerText;

			SqlConnection SqlConn = null;
			SqlDataAdapter da = null;
			SqlCommand SqlCommandTemp;

			try
			{
				SqlConn = new SqlConnection(connectionString);
				da = new SqlDataAdapter();

				// The connection is opened before command generation in the file-based branch and
				// after it in the automatic branch, so GenerateSQLAutomatic receives it unopened.
				if (!autoParam)
				{
					string strParametersFile = (string)appObject["SprocParametersFile"];
					SqlConn.Open();
					SPGenerator spGenerator = new SPGenerator(strParametersFile);
					SqlCommandTemp = spGenerator.GenerateSQLCommandandParams(SqlConn.Database, strProcName, nvcInputParams);
				}
				else
				{
					SqlCommandTemp = SPGenerator.GenerateSQLAutomatic(SqlConn, strProcName, nvcInputParams);
					SqlConn.Open();
				}

				da.SelectCommand = SqlCommandTemp;
				da.SelectCommand.Connection = SqlConn;

				// Create and fill the DataSet.
				DataSet dataSet = new DataSet();
				// Fill executes the procedure; the DataSet is not read afterwards, and only the
				// output parameter shapes the result.
				da.Fill(dataSet);

				//check return value from stored procedure
				if (da.SelectCommand.Parameters.Contains("@return_str"))
				{
					// The name check is exact; if the procedure leaves the parameter null,
					// DBNull's ToString yields an empty string.
					return da.SelectCommand.Parameters["@return_str"].Value.ToString();
				}
				else
				{
					return "<OK/>";
				}
			}
			catch (Exception e)
			{
				// The error lists only parameter names, not their values, and escapes the
				// exception text so the result stays well-formed XML.
				String strErrorTemp;
				strErrorTemp = "<error>";	
				strErrorTemp = strErrorTemp + "<description>error while executing stored procedure</description>";
				strErrorTemp = strErrorTemp + "<SavePointInputParams>";
				foreach (String  Key in nvcInputParams) 
				{
					strErrorTemp = strErrorTemp + "<item>" +  Key + "</item>";
				}
				strErrorTemp = strErrorTemp + "</SavePointInputParams>";

				strErrorTemp = strErrorTemp + "<exceptionMessage>" + System.Security.SecurityElement.Escape(e.Message) + "</exceptionMessage>";
				strErrorTemp = strErrorTemp + "<StackTrace>" + System.Security.SecurityElement.Escape(e.StackTrace) + "</StackTrace>";
				strErrorTemp = strErrorTemp + "</error>";

				return strErrorTemp;
			}
			finally
			{
				// The connection is closed only if it reached the Open state; a failure before
				// Open leaves nothing to close.
				if (SqlConn != null && SqlConn.State == System.Data.ConnectionState.Open)
				{
					SqlConn.Close();
				}
			}
			// end Call StoredProcedure 
		}

		/// <summary>
		/// Sets CurrentPage and has the main page rebuild its controls, without saving the current
		/// page's values or running any action hooks; it also refreshes dispCent from the session.
		/// </summary>
		public void JumpPage(string strPage)
		{
			dispCent = (displayCentral)sessionObject["currentMainPage"];
			sessionObject["CurrentPage"] = strPage;
			dispCent.updateControlArray();
		}

		/// <summary>
		/// Handles a click on page strPN within the Path whose number attribute equals paths. It
		/// saves the page's values, runs doAfterContextSave and validatePageBeforeSavePoints, then
		/// follows the element after that page in the path. A following Page becomes CurrentPage,
		/// and ClickAction recurses on it when it has no PlaceHolderArray. Following SavePoint
		/// elements run in order, each result stored as a savepoint, until one fails
		/// validatePageAfterSavePoint; a Page after them becomes the next page.
		/// </summary>
		public void ClickAction(string paths, string strPN)
		{
			XmlDocument loTempDocument = (XmlDocument)appObject["userPaths"];
			XmlNode loNode = loTempDocument.DocumentElement;
			// CurrentPage is set to the clicked page first, so a failed validation or a path
			// without a next step leaves it on the same page.
			sessionObject["CurrentPage"] = strPN;

			dispCent = (displayCentral)sessionObject["currentMainPage"];

			
			string strCurPageXml =  dispCent.getPageXML(ref lastInputParameters);

			storeState(strPN, strCurPageXml, "page");
			 
			 
			ActionClassContainer actionContainer = (ActionClassContainer)appObject["ActionClasses"];


			actionContainer.doAfterContextSave(strPN, MCContext.OuterXml);
			string msg = "";

			bool validatePage = true;
			validatePage = actionContainer.validatePageBeforeSavePoints(strPN, this.lastInputParameters, ref msg);

			// The alert appears only when validation failed and a message was given; a failure
			// with an empty message still blocks navigation.
			if(msg != "" && !validatePage)
			{
				string script;
				script =
					"<script language=\"JavaScript\">alert('" +  EncodeScriptString(msg) + "');</script>";	

				dispCent.RegisterStartupScript("PopUp", script);

			}

			XmlNode loCurrentNode = loNode;

			// look for click action in paths folder
			
			XmlNode loPathNode = loCurrentNode.SelectSingleNode("//Path[@number='" + paths + "']/Page[@Name='" + strPN + "']");

 
			if ( loPathNode != null)
			{
				if (validatePage)
				{
					XmlNode loNextNode = loPathNode.NextSibling;
					if ((loNextNode != null)&& loNextNode.Name.Equals("Page"))
					{
						XmlDocument loTempDocument2 = (XmlDocument)sessionObject["PageControls"];
						XmlNode loNode2 = loTempDocument2.DocumentElement;

						this.strNextPage = loNextNode.Attributes["Name"].InnerText;
						XmlNode loPageXML = loNode2.SelectSingleNode("//Page[@Name='" + this.strNextPage + "']/PlaceHolderArray"); 

						sessionObject["CurrentPage"] = this.strNextPage;
						if (loPageXML == null)
						{
							// The next page is handled as if clicked: its values are read and
							// saved under its name. The return skips the updateControlArray below
							// because the inner call already ran it.
							ClickAction(paths, this.strNextPage);

							return;
						}
					} // end if (loNextNode != null)
					else
					{
						// look for save points
						while ((loNextNode != null)&& (loNextNode.Name.Equals("SavePoint")))
						{
							string strSavePointName = loNextNode.SelectSingleNode("@Name").InnerText;
							String returnStr = executeSavePoint(strSavePointName);
 					
							// The savepoint result, success or error, is stored under the
							// savepoint's name before validation looks at the context.
							storeState(strSavePointName , returnStr, "savepoint");

							// validate page after savepoint
							msg = "";
							validatePage = true;
							validatePage = actionContainer.validatePageAfterSavePoint(strPN, strSavePointName, MCContext.OuterXml, ref msg);
							if(msg != "" && !validatePage)
							{
								string script;
								script =
									"<script language=\"JavaScript\">alert('" +  EncodeScriptString(msg) + "');</script>";	

								dispCent.RegisterStartupScript("PopUp", script);
							}
					
							// Returning here skips updateControlArray and leaves CurrentPage at
							// the clicked page.
							if (!validatePage)
							{
								return;
							}

							loNextNode = loNextNode.NextSibling;

						} // end while (loNextNode != null) save points

						// Without a Page after the savepoints, CurrentPage stays the clicked page.
						if ((loNextNode != null)&& loNextNode.Name.Equals("Page"))
						{
							this.strNextPage = loNextNode.Attributes["Name"].InnerText;
							sessionObject["CurrentPage"] = this.strNextPage;
						} // end if (loNextNode != null) 
					}
				}// end if (validatePage)
 
			} // end if (loPathNode != null) 

			dispCent.updateControlArray();
		} // end Clickact

		// Sets each input control under ctrl from the value saved for page strPN in MCContext; a control with no saved value keeps its own.
		public void prefillControl(string strPN, ref Control ctrl)
		{
			foreach (Control child in ctrl.Controls)
			{
				Control innerControl = child;
				// Children are filled before their own ID check, so controls nested under a
				// container without an ID are still reached.
				prefillControl(strPN, ref innerControl);
				if (child.ID == null)
				{
					continue;
				}
				XmlNode loItemNode = MCContext.DocumentElement.SelectSingleNode("//page[@name='" + strPN + "']//item[@dbcontrol='" + child.ID + "']");
				if (loItemNode == null)
				{
					continue;
				}
				// CheckBox text is parsed with Convert.ToBoolean, so saved text other than true or
				// false throws.
				if (child is TextBox)
				{
					((TextBox)child).Text = loItemNode.InnerText;
				}
				else if (child is CheckBox)
				{
					((CheckBox)child).Checked = Convert.ToBoolean(loItemNode.InnerText);
				}
				else if (child is ListControl)
				{
					((ListControl)child).SelectedValue = loItemNode.InnerText;
				}
			}
		}

		// Sets the attribute _page to strPN on every button under ctrl; baseControl.ClickAction reads it.
		public void addPageAttribute(string strPN, ref Control ctrl)
		{
			foreach (Control child in ctrl.Controls)
			{
				if (child is Button)
				{
					((Button)child).Attributes["_page"] = strPN;
				}
				Control innerControl = child;
				// Recursion reaches buttons at any nesting depth.
				addPageAttribute(strPN, ref innerControl);
			}
		}

		private static string EncodeScriptString(string value)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder(value.Length);
			foreach (char c in value)
			{
				if (char.IsLetterOrDigit(c) || c == ' ' || c == '.' || c == ',')
				{
					sb.Append(c);
				}
				else
				{
					sb.Append("\\u").Append(((int)c).ToString("x4"));
				}
			}
			return sb.ToString();
		}

	} // end class
}
