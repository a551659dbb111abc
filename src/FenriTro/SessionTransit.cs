using System;
using System.Web;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Xsl;
using System.Web.Security;
using System.Web.SessionState;
using System.Security.Principal;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Specialized;
using System.Text;




namespace FenriTro
{
	/// <summary>
	///	SessionTransit : conatins all the logic to hadle the Page jumping (validation of values when doing a page jump, savepoints executions, building of pages per specific XML file definitions)
	/// </summary>
	public partial class SessionTransit
	{
		
		///<summary>
		///The SessionTransit class constructor is used to initilize local variables and to create the XML that it's going to have the "MCContext" document that has all the information saved from the user interaction
		///</summary>
		public SessionTransit()
		{


            
			// Both objects are captured once here, so the instance must be created during a
			// request with session state enabled and keeps using that session.
			appObject=HttpContext.Current.Application;
			sessionObject=HttpContext.Current.Session;

			// Variable to control that the doBeforeDisplay method is executed only once in the transit from one page to another
			strLastPageDoBeforeDisplay = "";

			// Hashtable that contains the values of the Items that will be added to the MCContext document to be saved
			lastInputParameters = new Hashtable();

			// Current date and time to be added to the MCContext XML
			strCurDate = DateTime.Now.ToLongDateString();
			strCurTime = DateTime.Now.ToLongTimeString();

			// MCContext XML definition and this will be kept on a Session Variables, XML Document
			string strXml = "<context><generalInfo><contextCreationDate>";
			strXml = strXml + strCurDate;
			strXml = strXml + "</contextCreationDate>";
			strXml = strXml + "<contextCreationTime>";
			strXml = strXml + strCurTime+ "</contextCreationTime>";
			strXml = strXml + "<LastUpdateTime></LastUpdateTime>";
			strXml = strXml + "</generalInfo>";
			strXml = strXml + "<pagesList></pagesList>";
			strXml = strXml + "<savepointsList></savepointsList>";
			strXml = strXml + "<customdataList></customdataList>";
			strXml = strXml +"</context>";

			MCContext = new XmlDocument();
			MCContext.LoadXml(strXml);
                     
		}




		///<summary>
		///This method allows to get the context information stored, from a Page to another
		///</summary>
		///<returns>
		///Returns the XML document with the information that has been stored while the user is executing the transaction. NOTE: When the transaction has ended this information needs to be cleared from the session
		///</returns>
		public XmlDocument GetMCContext()
		{
			return MCContext;
		}




		///<summary>
		///This method is used to store the data that has been actually entered by the user in the pages populated. Each time a page is submitted via a click button during a transaction the Items data inside that page (DISPLAYS-INPUTS) that were translated and populated previously using the page XML definition from the PAGES definition file and converted to a HTML control, these Items are enumerated and the values are added to a XML variable defined within the constructor of this SessionTransit class as MCcontext.
		///</summary>
		///<param name="strNameAttribute">
		///Indicates the attribute name and value that is going to be added to the MCContext variable. This value could be the concept of page or save point, depending on the storeType attribute (second parameter of the method).
		///</param>
		///<param name="strXml">
		///Specifies the XML that is going to contain the attribute name information plus the collection of values (names and values) that are going to be added to the MCContext. 
		///</param>
		///<param name="strStoreType">
		///Specifies if the XML formed by the first 2 parameters of the method is going to be added to the MCContext definition as a Page value or as a save point value.
		///</param>
		public void StoreState(String strNameAttribute, String strXml, String strStoreType)
		{

			XmlNodeList xPage;
			XmlNode	xList;
			XmlNodeList xSavePoint;
			XmlNode	xSavepointsList;
			XmlNode	xLastUpdateTime;
			
			String info = "";
			String xAll = "";
			System.DateTime now = DateTime.Now;

			// The // path finds the first LastUpdateTime anywhere in the document; it is stamped
			// on every call, even when strStoreType matches none of the three kinds.
			xLastUpdateTime = MCContext.DocumentElement.SelectSingleNode("//LastUpdateTime");
			xLastUpdateTime.InnerText = DateTime.Now.ToLongTimeString();

			// The kind is compared case-sensitively with "page", "savepoint" and "customdata"; any
			// other value stores nothing.
			if (strStoreType.Equals("page" ))
			{
				info = "<page name='" + strNameAttribute + "' version='0'>";
				info = info + "<insertDate>" + now.ToString()+ "</insertDate>";
				// strXml is inserted as markup, not text; if it is not well-formed the InnerXml
				// assignment below throws XmlException.
				info = info + strXml;
				info = info + "</page>";

				xList = MCContext.DocumentElement.SelectSingleNode("pagesList");
				// The // path searches the whole document, not just pagesList, for page elements
				// with another name. The list is rebuilt with the new entry first and those others
				// after it, so storing a name again replaces its earlier entry. Example: storing
				// A, then B, then A again leaves A, B.
				xPage =  xList.SelectNodes("//page[@name!='"+strNameAttribute+"']");

				//this code selects all non newly added  pages in the list of pages
				xAll = xAll + info;
				for (int i=0; i < xPage.Count; i++)
				{
					xAll = xAll + xPage.Item(i).OuterXml;

				}
				MCContext.DocumentElement.SelectSingleNode("pagesList").InnerXml = xAll;
			}

			if (strStoreType.Equals("savepoint" ))
			{
				info = "<savepoint name='" + strNameAttribute + "' version='0'>";
				info = info + "<insertDate>" + now.ToString()+ "</insertDate>";
				info = info + strXml;
				info = info + "</savepoint>";

				xSavepointsList = MCContext.DocumentElement.SelectSingleNode("savepointsList");
				// Same replace-by-name rebuild as for pages; ClickAction passes the result string
				// of ExecuteSavePoint here.
				xSavePoint =  xSavepointsList.SelectNodes("//savepoint[@name!='"+strNameAttribute+"']");

				//this code selects all non newly added  pages in the list of pages
				xAll = xAll + info;
				for (int i=0; i < xSavePoint.Count; i++)
				{
					xAll = xAll + xSavePoint.Item(i).OuterXml;
				}
				MCContext.DocumentElement.SelectSingleNode("savepointsList").InnerXml = xAll;
			}
			
			if (strStoreType.Equals("customdata" ))
			{
				info = "<customData name='" + strNameAttribute + "' version='0'>";
				info = info + "<insertDate>" + now.ToString()+ "</insertDate>";
				// Wrapping in a text element does not make strXml plain text: InnerXml still
				// parses it, so characters such as < and & must already be escaped.
				info = info + "<text>" + strXml+"</text>";
				info = info + "</customData>";

				xSavepointsList = MCContext.DocumentElement.SelectSingleNode("customdataList");
				xSavePoint =  xSavepointsList.SelectNodes("//customData[@name!='"+strNameAttribute+"']");

				//this code selects all non newly added  pages in the list of pages
				xAll = xAll + info;
				for (int i=0; i < xSavePoint.Count; i++)
				{
					xAll = xAll + xSavePoint.Item(i).OuterXml;
				}
				MCContext.DocumentElement.SelectSingleNode("customdataList").InnerXml = xAll;
			}
		}// StoreState




		///<summary>
		///This method sets the first page of a path as the current page, optionally storing the current page in the MCContext first
		///</summary>
		///<param name="pathName">
		///Name of the path whose first page becomes the current page
		///</param>
		///<param name="saveCurPage">
		///"Y" to store the values of the current page in the MCContext before jumping
		///</param>
		public void JumpPath(string pathName, string saveCurPage)
		{
			// Only an exact "Y" saves. The save uses dispCent as set by the last JumpPage or
			// ClickAction call on this instance.
			if (saveCurPage.Equals("Y"))
			{
				string strCurPage = (string) sessionObject["CurrentPage"];
				string pageXml = dispCent.GetPageXml(ref lastInputParameters);
				StoreState(strCurPage, pageXml, "page");
				ActionClassContainer actions=(ActionClassContainer) appObject["ActionClasses"];
				actions.DoAfterContextSave(strCurPage,MCContext.OuterXml);
			}

			XmlDocument xPathDoc = (XmlDocument) appObject["userPaths"];
			XmlNode root = xPathDoc.DocumentElement;
			// Page[1] is the first Page child of the path. If the path or page is not found,
			// CurrentPage and strNextPage keep their values.
			XmlNode firstPage = root.SelectSingleNode("//Path[@Name=" + XPathLiteral(pathName) + "]/Page[1]");
			if (firstPage != null)
			{
				strNextPage = firstPage.Attributes["Name"].InnerText;
				sessionObject["CurrentPage"] = strNextPage;
			}
		}// JumpPath




		///<summary>
		///This method is used to load the tables within the place holders control in a page that is populated dinamically. This dinamic populating is done translating a XML definition into a real html object like... text label, checkbox, radiobutton group, etc...
		///</summary>
		///<param name="dispCent">
		///The page that loads the user controls placed in the table.
		///</param>
		///<param name="table1">
		///The table control (System.Web.UI.WebControls namespace) that is populated with one row for each tr element of the page definition
		///</param>
		///<param name="menuPlaceHolder">
		///This parameter is the control that that contains the option menus that allows the user to do the navigation on the application, depending on each case a static menu can be seen on the pages or also a dynamic menu with options created on run-time can be also created
		///</param>
		///<param name="h">
		///Hash table that is used to store the place holders during the translation process. The key is the name given to the place holders objects.
		///</param>
		///<param name="strPN">
		///Name of the page to be populated. 
		///</param>
		public void FillTable(DisplayCentral dispCent, ref Table table1, 
			ref PlaceHolder menuPlaceHolder, ref Hashtable h, string strPN)
		{
			// The table records its page in _page, the same attribute AddPageAttribute puts on
			// buttons.
			table1.Attributes.Add("_page",strPN);

			string strUserControlsDir = System.Configuration.ConfigurationSettings.AppSettings["APP_USERCONTROLS_FOLDER"];

			bool bPrefill  = false;

			XmlDocument xPageControlsDoc;
			xPageControlsDoc = (XmlDocument) sessionObject["PageControls"];
			XmlNode root = xPageControlsDoc.DocumentElement;

			// The page must exist and contain a PlaceHolderArray; otherwise the attribute and tr
			// lookups below fail with a null reference.
			XmlNode pageXml= root.SelectSingleNode("//Page[@Name=" + XPathLiteral(strPN) + "]");

			//check action script in current page
			XmlAttribute action= pageXml.Attributes["action"];      
			if (action != null)
			{  
				// DoBeforeDisplay runs once per arrival at a page: building the same page again
				// skips it until a different page with an action has been displayed.
				if (strLastPageDoBeforeDisplay.Equals(strPN)==false)
				{
					string actionName = action.InnerText;
					ActionClassContainer actions=(ActionClassContainer) appObject["ActionClasses"];
					actions.InstantiateActionClass(actionName, strPN);
					actions.DoBeforeDisplay(strPN,MCContext.OuterXml);
					strLastPageDoBeforeDisplay=strPN ; 
				}
			}

			// BackButton, formMethod and ClearPageCache are reset on every call, so a page without
			// the attribute never inherits the previous page's setting. BackButton is YES unless
			// exactly NO, formMethod POST unless exactly GET, ClearPageCache NO unless exactly
			// YES.
			sessionObject["BackButton"] = "YES";

			XmlAttribute backButton = pageXml.Attributes["BackButton"];
			XmlAttribute formMethod = pageXml.Attributes["FormMethod"];
					
			if (backButton !=null)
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
				if (formMethod.InnerText.Equals("GET"))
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
 


			sessionObject["ClearPageCache"] = "NO";


			XmlAttribute clearPageCache = pageXml.Attributes["ClearPageCache"];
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
				sessionObject["ClearPageCache"] = "NO";
			}
	


			//extract Placeholders Array
			XmlNode phxml = pageXml.SelectSingleNode("PlaceHolderArray");
		
			XmlNode node1 = pageXml.SelectSingleNode("@prefill");

			XmlNode xTitle= pageXml.SelectSingleNode("Title");

			if (xTitle != null)
			{
				sessionObject["Title"] = xTitle.InnerText;
			}
			else
			{
				sessionObject["Title"] = "FrameControl application";
			}

			// prefill is case-insensitive: "y" and "Y" both turn it on.
			if ((node1 != null) && (node1.InnerText.ToUpper() == "Y"))
			{

				// Prefill Controls with Saved Xml
				bPrefill = true;
			}
			// create a page table with our ph array
			// <table> for PlaceHolder control
		
			//Create table for <tr> values
			XmlNodeList xList1 = phxml.SelectNodes("tr");

			XmlNode xMenu;
			// The menu node is looked up in the whole PageControls document, not in this page, so
			// every page shares one menu.
			xMenu = root.SelectSingleNode("//menuControl");
			if (xMenu != null)
			{
				try
				{
					String strPath=strUserControlsDir+"/"+xMenu.InnerText+".ascx";
					Control phmenu = dispCent.LoadControl(strPath);
					// The control is loaded on every call but added only to an empty placeholder,
					// so repeated fills never show two menus.
					if (menuPlaceHolder.HasControls() == false)
					{
						menuPlaceHolder.Controls.Add(phmenu);
					}

				}
				catch (FileNotFoundException e)
				{
					//the control does not exist
					sessionObject["ERROR"] = e.Message;
					// The exception text is overwritten at once by a fixed message; only the
					// console still receives it.
					sessionObject["ERROR"] = "The control defined in the node &#0060;menuControl&#0062; does not exist in the folder defined in APP_USERCONTROLS_FOLDER.";
					Console.WriteLine(e.Message);
				}
				catch (FileLoadException e)
				{
					//the file could not be loaded for another reason
					sessionObject["ERROR"] = e.Message;
					sessionObject["ERROR"] = "The control defined in the node &#0060;menuControl&#0062; could not be loaded.";
					Console.WriteLine(e.Message);
				}
			}
			else
			{
				sessionObject["ERROR"] = "Define a node &#0060;menuControl&#0062; in the XML APP_PAGECONTROLS.";
			}

			// Each tr becomes one row; a td without a name child becomes an empty cell, which
			// keeps the column layout.
			for (int i = 0; i < xList1.Count ; i++)
			{
				string strPhName = "";

				TableRow tr1 = new TableRow();
				XmlNodeList xList2 = xList1.Item(i).SelectNodes("td");

				// count the number of columns in this TR
				for (int j=0;j<xList2.Count; j++)
				{
					TableCell tc1 = new TableCell();
					//each td element get the name from it's xml children

					if (xList2.Item(j).SelectSingleNode("name") != null)
					{
						strPhName = xList2.Item(j).SelectSingleNode("name").InnerText;

						XmlAttributeCollection alist = xList2.Item(j).Attributes;

						XmlAttribute [] attrArray = new XmlAttribute[alist.Count];
						alist.CopyTo(attrArray, 0);

						//populate TD attributes with supported xml values
						foreach (XmlAttribute attr in attrArray)
						{
							// Attribute names and align or valign values are case-insensitive;
							// unrecognised ones are ignored. A non-numeric colspan or rowspan, or
							// a bad unit, throws here, outside the try below, and stops the whole
							// fill.
							switch(attr.Name.ToLower())
							{
							case "width":
								tc1.Width = Unit.Parse(attr.Value);
								break;
							case "colspan":
								tc1.ColumnSpan = Int32.Parse(attr.Value);
								break;
							case "rowspan":
								tc1.RowSpan = Int32.Parse(attr.Value);
								break;
							case "border":
								tc1.BorderWidth = Unit.Parse(attr.Value);
								break;
							case "height":
							// heigth is accepted as a second spelling of height.
							case "heigth":
								tc1.Height = Unit.Parse(attr.Value);
								break;
							case "align":
								switch(attr.Value.ToLower())
								{
								case "center":
									tc1.HorizontalAlign = HorizontalAlign.Center;
									break;
								case "justify":
									tc1.HorizontalAlign = HorizontalAlign.Justify;
									break;
								case "left":
									tc1.HorizontalAlign = HorizontalAlign.Left;
									break;
								case "right":
									tc1.HorizontalAlign = HorizontalAlign.Right;
									break;
								}
								break;
							case "valign":
								switch(attr.Value.ToLower())
								{
								case "bottom":
									tc1.VerticalAlign = VerticalAlign.Bottom;
									break;
								case "middle":
									tc1.VerticalAlign = VerticalAlign.Middle;
									break;
								case "top":
									tc1.VerticalAlign = VerticalAlign.Top;
									break;
								}
								break;
							}

						}

						if (strPhName != "")
						{

							// Create PlaceHolder for this cell
							PlaceHolder p1 = new PlaceHolder();

							try
							{
								// Any error for this cell is caught and written to the trace,
								// leaving the cell empty while the fill goes on. That includes
								// h.Add below failing on a placeholder name already in h, so each
								// name may appear once per page.
								Control ascx1 = dispCent.LoadControl(strUserControlsDir+"/"+strPhName+".ascx");
								if (bPrefill)
								{
									PrefillControl(strPN, ref ascx1);

								}
								AddPageAttribute(strPN, ref ascx1);
								ascx1.ID = strPhName;
								p1.Controls.Add(ascx1);

								h.Add(strPhName, p1);
								tc1.Controls.Add((Control)h[strPhName]);

							}
							catch(Exception e)
							{
								dispCent.Trace.Warn( "error while loading PageControl.ascx",e.ToString());
							}
						}
					}

					// AddAt(j) appends, since cells are added in column order.
					tr1.Cells.AddAt(j, tc1);

				}
				table1.Rows.Add(tr1);
			}
		} //FillTable







		///<summary>
		///This method is extremelly important, it is also used in the navigation between pages or mainly is used to execute the save point procedures that contains all the business logic defined
		///</summary>
		///<param name="strSavePoint">
		///Name of the save point that needs to be processed - executed. The save points are defined in the DBSavePoints.xml file that is a collection of the save point objects. But each of them is assignable to a Page because each page defined in the PageControls.xml file needs to know that a specific save point is executed after the page has been submitted with the collection of input parameters, this is done in the pages definition
		///</param>
		///<returns>
		///Returns an XML definition that has the execution result information. It contains the output parameters of the stored procedure that has been called. This value can be then validated in the SessionTransit.ClickAction method and the flow of the navigation can be coordinated according to some value that the stored procedure can return and that has been defined as an output parameter of the stored procedure
		///</returns>
		///
		public string ExecuteSavePoint(string strSavePoint)
		{
			String strConnect = System.Configuration.ConfigurationSettings.AppSettings["FenriTro_DB"];
			NameValueCollection collParam = new NameValueCollection();
			bool bAutomatic=false;

			XmlDocument xarrayDoc =(XmlDocument)sessionObject["DBSavePoints"];
			XmlNode root = xarrayDoc;
			XmlNode parent1 = root.SelectSingleNode("//SavePoint[@Name='"+strSavePoint+"']");

			if (parent1 == null)
			{
				string errStr="<error>Save point ";
				errStr = errStr + strSavePoint;
				errStr = errStr +" node not existing</error>";
				return errStr;
			}

			// These // paths start at the document root, not at parent1: with duplicate names the
			// first save point supplies autoParam and Procedure, while the parameter list gathers
			// DBControl nodes from all of them.
			XmlNode node1 = parent1.SelectSingleNode("//SavePoint[@Name='"+strSavePoint+"']/@autoParam");
			// autoParam must be exactly "Y" to choose automatic parameter generation.
			if ((node1 != null) && (node1.InnerText == "Y"))
			{
				bAutomatic=true;
			}

			XmlNode node2 = parent1.SelectSingleNode("//SavePoint[@Name='"+strSavePoint+"']/Procedure");
			if (node2 == null)
			{
				return "<error>Procedure name is not defined in the save point node</error>";

			}


			XmlNodeList xList3 = parent1.SelectNodes("//SavePoint[@Name='"+strSavePoint+"']/InputParams/Param/DBControl");
			string strPagename;
			string strControlName;

			if (MCContext != null)
			{
				foreach(XmlNode elem2 in xList3)
				{

					// Each DBControl reads page.control, split at the first dot: "Page1.txtName"
					// gives page Page1 and control txtName. No dot, or a dot at the end, is
					// rejected.
					int dotIndex = elem2.InnerText.IndexOf(".");
					if ((dotIndex == -1) | (dotIndex == (elem2.InnerText.Length-1)))
					{
						string errStr="<error>Use a dot before control name</error>";
						return errStr;
					}
					strPagename = elem2.InnerText.Substring(0,dotIndex);
					strControlName = elem2.InnerText.Substring(dotIndex + 1,elem2.InnerText.Length-dotIndex-1);
                    // The page part SESSION, in any letter case, reads the value from session
                    // state instead of the saved pages.
                    if (strPagename.ToUpper().Equals("SESSION"))
					{
						object objParam ;
						objParam = sessionObject[strControlName];
						if (objParam == null)
						{
							string errStr="<error>" + strControlName + " is not defined in SESSION</error>";
							return errStr;
						}
						Type type1 = objParam.GetType();

					
						XmlNode parent3 = elem2.ParentNode;

						// A DBParam child renames the procedure parameter; without it the control
						// name is used. NameValueCollection.Add does not replace, so a repeated
						// name collects comma-separated values.
						XmlNode node3 = parent3.SelectSingleNode("DBParam");

						if (node3 == null)
						{
							// Only string, Int32, Single and Double session values are passed; any
							// other type is skipped without an error. Numbers are converted with
							// the current culture.
							if (type1.Equals(Type.GetType("System.String")))
							{
								collParam.Add(strControlName,(String) objParam);
							}
							if (type1.Equals(Type.GetType("System.Int32")))
							{
								collParam.Add(strControlName,System.Convert.ToString((Int32) objParam));
							}
							if (type1.Equals(Type.GetType("System.Single")))
							{
								collParam.Add(strControlName,System.Convert.ToString((float) objParam));
							}
							if (type1.Equals(Type.GetType("System.Double")))
							{
								collParam.Add(strControlName,System.Convert.ToString((double) objParam));
							}
						}
						else
						{
							if (type1.Equals(Type.GetType("System.String")))
							{
								collParam.Add(node3.InnerText,(String) objParam);
							}
							if (type1.Equals(Type.GetType("System.Int32")))
							{
								collParam.Add(node3.InnerText,System.Convert.ToString((Int32) objParam));
							}
							if (type1.Equals(Type.GetType("System.Single")))
							{
								collParam.Add(node3.InnerText,System.Convert.ToString((float) objParam));
							}
							if (type1.Equals(Type.GetType("System.Double")))
							{
								collParam.Add(node3.InnerText,System.Convert.ToString((double) objParam));
							}
						}
					}
					else
					{
						XmlDocument xPageControlsDoc = (XmlDocument) sessionObject["PageControls"];

                        // get the page
						XmlNode root3 = xPageControlsDoc.DocumentElement;
						// This checks only that the page is defined in PageControls; the value
						// itself comes from the saved page in MCContext below.
						XmlNode pageXml= root3.SelectSingleNode("//Page[@Name='" + strPagename + "']/PlaceHolderArray");

						// test if it exists
						if (pageXml == null)
						{
							string errStr=("<error> In " + elem2.InnerText+" the first parameter should be a page name</error>");
							return errStr;
						}

						// now get the dbcontrol from the mcontext object.
						XmlNodeList dbControl;
						if (MCContext != null)
						{
							dbControl = MCContext.DocumentElement.SelectNodes("//page[@name='" + strPagename + "']//item[@dbcontrol='" + strControlName + "']");

							//now get the value to put 
							if (dbControl.Count>1)
							{
								string errStr="<error>dbcontrol " + strControlName +" has been defined more than one time in the same page</error>";
								return errStr;
							}

							if (dbControl.Count==0)
							{
								string errStr="<error>No dbcontrol " + strControlName +" has been defined</error>";
								return errStr;
							}
							if (dbControl.Count==1)
							{
								
								//if there is no DBParam node then use the control name
								XmlNode node4 = elem2.ParentNode.SelectSingleNode("DBParam");
								if (node4 == null)               
								{   
									collParam.Add(strControlName,dbControl.Item(0).InnerText);
								}
								else                                                                    
								{   
									collParam.Add(node4.InnerText, dbControl.Item(0).InnerText);
								}

							}
						}
					}
				}
			}
			else
				return "<error>MCContext document is null</error>";
			
			String query1 = node2.InnerText;

			//now execute the DB command query using the collection of parameters we got above

			SqlConnection conn = null;
			SqlDataAdapter dadap = null;

			try
			{
				conn=new SqlConnection(strConnect);
				dadap = new SqlDataAdapter();

				SqlCommand cmd;

				// Without autoParam the parameters come from the file named by the
				// SprocParametersFile application value.
				if (bAutomatic == false)
				{
                    String strParametersFile = (string) appObject["SprocParametersFile"];
					conn.Open();
					SPGenerator gen = new SPGenerator(strParametersFile);
		
					cmd = gen.GenerateSqlCommandandParams(conn.Database, query1, collParam);
				}
				else
				{
					cmd = SPGenerator.GenerateSqlAutomatic(conn,query1,collParam);
					conn.Open();
				}

				dadap.SelectCommand = cmd;

				dadap.SelectCommand.Connection = conn;


				DataSet ds = new DataSet();
				// Fill finds the connection already open, so it leaves it open and the finally
				// block closes it.
				dadap.Fill(ds);


				String cmdRValue;
				cmdRValue = "";
				// Only Output, InputOutput and ReturnValue parameters are reported, as a sequence
				// of elements with no single root, and <OutParam>None</OutParam> when there are
				// none. Values are escaped for XML.
				foreach (SqlParameter param in dadap.SelectCommand.Parameters)
				{
					if (param.Direction == System.Data.ParameterDirection.Output)
					{
						cmdRValue = cmdRValue + "<Output>";
						cmdRValue = cmdRValue + "<Name>" + param.ParameterName + "</Name>";
						cmdRValue = cmdRValue + "<Value>" + System.Security.SecurityElement.Escape(Convert.ToString(param.Value)) + "</Value>";
						cmdRValue = cmdRValue + "</Output>";
					}
					if (param.Direction == System.Data.ParameterDirection.ReturnValue)
					{
						cmdRValue = cmdRValue + "<ReturnValue>";
						cmdRValue = cmdRValue + "<Name>" + param.ParameterName + "</Name>";
						cmdRValue = cmdRValue + "<Value>" + System.Security.SecurityElement.Escape(Convert.ToString(param.Value)) + "</Value>";
						cmdRValue = cmdRValue + "</ReturnValue>";
					}
					if (param.Direction == System.Data.ParameterDirection.InputOutput)
					{
						cmdRValue = cmdRValue + "<InputOutput>";
						cmdRValue = cmdRValue + "<Name>" + param.ParameterName + "</Name>";
						cmdRValue = cmdRValue + "<Value>" + System.Security.SecurityElement.Escape(Convert.ToString(param.Value)) + "</Value>";
						cmdRValue = cmdRValue + "</InputOutput>";
					}

				}
				if (cmdRValue.Length == 0)
				{
					cmdRValue = cmdRValue + "<OutParam>None</OutParam>";
				}
				return cmdRValue;
			}

			catch (SqlException e)
			{
				// Only SqlException becomes an error string; other exceptions reach the caller.
				string eStr="<error>";
				eStr= eStr + "<description>error while executing stored procedure.";
				eStr= eStr + "SQLException occured.</description>";
				eStr= eStr + "<SavePointInputParams>";
				// Enumerating a NameValueCollection yields its keys, so the error lists parameter
				// names only, not their values.
				foreach (String str in collParam)
				{
					eStr= eStr + "<item>" + str + "</item>";
				}
				eStr= eStr + "</SavePointInputParams>";
				eStr= eStr + "<exceptionMessage>" +System.Security.SecurityElement.Escape(e.Message)+"</exceptionMessage>";
				eStr= eStr + "<StackTrace>" +System.Security.SecurityElement.Escape(e.StackTrace)+"</StackTrace>";
				eStr= eStr + "</error>";
				return eStr;  
			}
			finally
			{
				if (conn.State == ConnectionState.Open)
				{
					conn.Close();
				}
			}
		}// ExecuteSavePoint



		///<summary>
		///This method is highly important: It allows to Jump between pages and it also can manage the display of DHTML elements, for example combo boxes, pop ups and it can be extended to have more DHTML as non visble fields in the HTML definition to be populated taking values from the page controls as input dynamise.
		///</summary>
		///<param name="strPage">
		///Page name where the method is going to be executed. NOTE: Depending on this value the Page controls are populated and displayed
		///</param>
		public void JumpPage(string strPage)
		{


			dispCent = (DisplayCentral) sessionObject["currentMainPage"];

			sessionObject["CurrentPage"]=strPage;

			//At session start there is no page yet: the page that asked for the jump builds itself.
			if (dispCent != null)
				dispCent.UpdateControlArray();


		}// JumpPage  






           


		///<summary>
		///This method allows to validate the page before submitting it and to validate, if necessary, that the save point executes normal without exceptions. This method is highly important because it validates and coordinates the navigation through the pages and also the validation of values entered by the user before the save point defined for a specific page is executed. It being coordinated controlling the DOM nodes and attributes defined in the XML files, so for example given an XML page definition, the next page is going to be loaded only in case that all the logic definied in the app user objects has been satisfied and the stored procedures defined has been executed in a successfull manner. 
		///</summary>
		///<param name="paths">
		///Number of the path, as defined in the user paths XML, that is followed from the currentPage
		///</param>
		///<param name="strPN">
		///Page name to process. The parameter is request to validate that the XML that contains the information loaded for the page is the same that is being submitted.
		///</param>
		public void ClickAction(String paths, String strPN)
		{

            XmlDocument xPathDoc;

			xPathDoc = (XmlDocument) appObject["userPaths"];

			XmlNode root = xPathDoc.DocumentElement;
			XmlNode parent = root;

			// CurrentPage is set to the submitted page first, so any stop below leaves the user on
			// it.
			sessionObject["CurrentPage"]=strPN;

			dispCent = (DisplayCentral) sessionObject["currentMainPage"];
			// GetPageXml refills lastInputParameters, which the validation below receives.
			string pageXml = dispCent.GetPageXml(ref lastInputParameters);

			StoreState(strPN, pageXml, "page");

			ActionClassContainer actions=(ActionClassContainer) appObject["ActionClasses"];

			actions.DoAfterContextSave(strPN,MCContext.OuterXml);

			string popUpMessage="";
			bool proccedActionClicked ;
			proccedActionClicked = actions.ValidatePageBeforeSavePoints(strPN,lastInputParameters,out popUpMessage);
			// The popup appears only when validation fails with a message; a failure without a
			// message blocks without notice.
			if  ((popUpMessage.Length != 0) & (proccedActionClicked ==false))
			{
				// generate javascript popup if errors during validation
				string strPopup="<script language=\"JavaScript\">alert('" + EncodeJsString(popUpMessage) + "');</script>";
				dispCent.RegisterStartupScript("PopUp",strPopup );
			}

			// The path is chosen by its number attribute; if the page is not in that path, nothing
			// advances.
			XmlNode childNode = parent.SelectSingleNode("//Path[@number=" + XPathLiteral(paths) + "]/Page[@Name=" + XPathLiteral(strPN) + "]");
			if (childNode != null)
			{
				if (proccedActionClicked)
				{

					XmlNode nextNode = childNode.NextSibling;

					if ((nextNode !=  null ) && (nextNode.Name.Equals("Page")))
					{

						XmlDocument xarrayDoc = (XmlDocument) sessionObject["PageControls"];
						XmlNode root2 = xarrayDoc.DocumentElement;
						strNextPage = nextNode.Attributes["Name"].InnerText;

						XmlNode parent1 = root2.SelectSingleNode("//Page[@Name='" + strNextPage + "']/PlaceHolderArray");
                        
						sessionObject["CurrentPage"]=strNextPage;

						// A next page with no PlaceHolderArray is treated as submitted in turn and
						// skipped; the call stores the current screen's values under that page's
						// name. The recursion stops at the first page that has one or at the end
						// of the path.
						if (parent1 == null)
						{
							//skip to next page - doesnt exist
							ClickAction(paths,strNextPage);
							return;
						}
					}
					else
					{
						// Consecutive SavePoint siblings run in document order; any other sibling
						// node, a comment included, ends the walk.
						while  (nextNode != null && nextNode.Name.Equals("SavePoint"))
						{
							string strNameval = nextNode.SelectSingleNode("@Name").InnerText;

							//if no errors - execute save point now
							string spResult;
							spResult=ExecuteSavePoint(strNameval);

							// Each result, error string or output list, is stored under the save
							// point name before validation, so the validator sees it in the
							// MCContext text it receives.
							StoreState(strNameval,spResult,  "savepoint");

							popUpMessage = "";
							proccedActionClicked = true;
							proccedActionClicked = actions.ValidatePageAfterSavePoint(strPN,strNameval, MCContext.OuterXml, out popUpMessage);

							if  ((popUpMessage.Length != 0) & (proccedActionClicked ==false))
							{
								// generate javascript popup if errors during validation
								string strPopup="<script language=\"JavaScript\">alert('" + EncodeJsString(popUpMessage) + "');</script>";
								dispCent.RegisterStartupScript("PopUp",strPopup );
							}

							//stop if save point failed
							if (proccedActionClicked == false)
								return;

							nextNode = nextNode.NextSibling;
						}

						// If the save points end the path, CurrentPage stays on the submitted
						// page.
						if ((nextNode !=  null ) && (nextNode.Name.Equals("Page")))
						{
							strNextPage = nextNode.Attributes["Name"].InnerText;
							sessionObject["CurrentPage"]=strNextPage;
						}
					}

				}			
			}


			dispCent.UpdateControlArray();

		}// ClickAction

		///<summary>
		///Sets each input control under ctrl from the value saved for the page strPN in the MCContext (the reverse of ApplicationTransit.CreateXmlFlow). A control with no saved value keeps its own.
		///</summary>
		public void PrefillControl(string strPN, ref Control ctrl)
		{
			foreach (Control child in ctrl.Controls)
			{
				Control innerControl = child;
				// Children are filled before their parent, and the whole subtree is walked even
				// under controls that have no ID.
				PrefillControl(strPN, ref innerControl);
				if (child.ID == null)
					continue;
				// The lookup matches what StoreState saved: the page by its name attribute, the
				// item by a dbcontrol attribute equal to the control ID.
				XmlNode item = MCContext.DocumentElement.SelectSingleNode("//page[@name=" + XPathLiteral(strPN) + "]//item[@dbcontrol=" + XPathLiteral(child.ID) + "]");
				if (item == null)
					continue;
				// CheckBox also covers RadioButton. Convert.ToBoolean accepts only true or false
				// in any letter case and throws otherwise; setting SelectedValue to a value not
				// among the list items throws.
				if (child is TextBox)
					((TextBox)child).Text = item.InnerText;
				else if (child is CheckBox)
					((CheckBox)child).Checked = Convert.ToBoolean(item.InnerText);
				else if (child is ListControl)
					((ListControl)child).SelectedValue = item.InnerText;
			}
		}// PrefillControl

		///<summary>
		///Sets the attribute _page to strPN on every button under ctrl, so that BaseControl.ClickAction knows the page.
		///</summary>
		public void AddPageAttribute(string strPN, ref Control ctrl)
		{
			foreach (Control child in ctrl.Controls)
			{
				// Only Button and its subclasses are tagged; LinkButton and ImageButton do not
				// derive from Button.
				if (child is Button)
					((Button)child).Attributes["_page"] = strPN;
				Control innerControl = child;
				AddPageAttribute(strPN, ref innerControl);
			}
		}// AddPageAttribute

		private static string EncodeJsString(string value)
		{
			StringBuilder sb = new StringBuilder();
			if (value == null)
				return "";
			foreach (char c in value)
			{
				if (Char.IsLetterOrDigit(c) || c == ' ')
					sb.Append(c);
				else
					sb.Append("\\u" + ((int)c).ToString("x4"));
			}
			return sb.ToString();
		}

		private static string XPathLiteral(string value)
		{
			if (value == null)
				value = "";
			// XPath 1.0 literals have no escape character, so the value is wrapped in whichever
			// quote it lacks; with both, concat joins the pieces. Example: a'b"c becomes
			// concat('a',"'",'b"c'). Null is treated as empty.
			if (value.IndexOf('\'') < 0)
				return "'" + value + "'";
			if (value.IndexOf('"') < 0)
				return "\"" + value + "\"";
			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}

		#region Properties & Methods
		/// <summary>
		/// Built by the constructor and changed only by StoreState; action classes receive it as
		/// OuterXml text.
		/// </summary>
		private XmlDocument MCContext;
		private string strCurDate;
		private string strCurTime;

		//HTTPApplicationState
		private HttpApplicationState	appObject;
		//Session State of 
		private HttpSessionState			sessionObject;
		private FenriTro.DisplayCentral dispCent;
		private string strNextPage;

		/// <summary>
		/// Name of the last page whose action ran DoBeforeDisplay; empty until then.
		/// </summary>
		private string strLastPageDoBeforeDisplay;

		/// <summary>
		/// Filled by GetPageXml on each save and passed to ValidatePageBeforeSavePoints.
		/// </summary>
		private Hashtable lastInputParameters;
		#endregion
	}// End of class SessionTransit

}
