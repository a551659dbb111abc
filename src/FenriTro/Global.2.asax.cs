/*
 * Sets up ASP.NET application and session state from XML files named in appSettings, and sets the
 * culture of each request's thread. At application start it loads the paths document and the
 * stored-procedure parameters document into Application state, and compares the number of sproc
 * elements with a limit held in a field. At session start it does the same for the save-points and
 * page-controls documents, storing them in Session state. A failed load of the paths, save-points
 * or page-controls file stores an HTML message in the ERROR entry instead of the document; that
 * message describes the XML shape the file should have. The request culture comes from the
 * CulturePref cookie, with en-GB as the fallback.
 */
using System;
using System.Web;
using System.Web.SessionState;
using System.Configuration;
using System.Globalization;
using System.Threading;
using System.Xml;

namespace fenritro
{
	public class Global : System.Web.HttpApplication
	{
		#region Licensing Variables
		/// <summary>
		/// Limits compared with element counts: LNPdebug for Page, LNSPdebug for SavePoint and
		/// LNSPTdebug for sproc elements. They are strings, go through Convert.ToInt32 for each
		/// comparison, and the string itself is what gets stored when a count exceeds it.
		/// </summary>
		private string LNPdebug="10";
		private string LNSPdebug="5";
		private string LNSPTdebug="5";
		/// <summary>
		/// Counter raised at session start and lowered at session end; it is an instance field, not
		/// shared Application state.
		/// </summary>
		private int USdebug=0;
		/// <summary>
		/// Bound that USdebug/2 must exceed before a new session is transferred to the
		/// APP_REDIRECTERROR page.
		/// </summary>
		private int LSdebug=5;
		#endregion

		public Global()
		{
			InitializeComponent();
		}	
		
		public void Application_Start(Object sender, EventArgs e)
		{
			//
			// AllPaths XML document ================================================
			//

			//used for demo
			USdebug=0;
			// Stays "FALSE" unless the paths load below fails, when it is replaced by an HTML
			// message.
			Application["ERROR"]="FALSE";
			
			// Read paths from XML. The XML file is loaded only once.
			string XMLPaths	= ConfigurationSettings.AppSettings["APP_ALLPATHS"];
			// MapPath turns the configured virtual path into the physical file path that
			// XmlDocument.Load needs.
			string PXMLPaths = Server.MapPath(XMLPaths);

			XmlDocument xmlPathsDoc = new XmlDocument();
			XmlNodeList pathList;
			ApplicationTransit appTransit;
			
			try
			{
				xmlPathsDoc.Load(PXMLPaths);					
				Application["userPaths"]=xmlPathsDoc;

				// get list of paths 
				pathList = xmlPathsDoc.DocumentElement.SelectNodes("//Path");
				// "//Path" matches Path elements at any depth, so nested ones are counted too; for
				// the sample layout in the error text the count is 1.
				appTransit = new ApplicationTransit(pathList.Count);
				Application.Add("ApplicationTransit", appTransit);				
			}
			catch (Exception)
			{
				// Each line appends to the same entry to build one HTML string; when this runs, no
				// ApplicationTransit entry is added to Application state.
				Application["ERROR"]="Error while loading the XML file defined in APP_ALLPATHS.";
				Application["ERROR"]=Application["ERROR"] + "<BR/>";
				Application["ERROR"]=Application["ERROR"] + "The XML document should have the following structure:";
				Application["ERROR"]=Application["ERROR"] + "<BR/>";
				// The &#0060; and &#0062; entities render as angle brackets, so the sample XML
				// shows as text in the page instead of being parsed as markup.
				Application["ERROR"]=Application["ERROR"] + "&#0060;AllPaths&#0062;<BR/>   &#0060;Path number=\"0\" Name=\"default\"&#0062;<BR/>       &#0060;Page Name=\"firstpage\"/&#0062;<BR/>   &#0060;/Path&#0062;<BR/>&#0060;/AllPaths&#0062;";
			}
						
			// 
			// Store procedures XML document ================================================
			//
			// Read store procedure parameters from XML. 
			// Parameters for the procedures are defined in XML.
			string XMLSProc	= ConfigurationSettings.AppSettings["APP_STOREDPROCEDURES"];
			string PXMLSProc = Server.MapPath(XMLSProc);
			XmlDocument xmlDocSProc = new XmlDocument();
	
			xmlDocSProc.Load(PXMLSProc);
			XmlNodeList sprocList;
			sprocList=xmlDocSProc.SelectNodes("//sproc");

			// Example: 7 sproc elements gives 7 > 5, so StoreProcLicence becomes the string "5";
			// with 5 or fewer it is "VALID".
			if (sprocList.Count > Convert.ToInt32(LNSPTdebug))
			{
				Application["StoreProcLicence"]=LNSPTdebug;
			}
			else
			{
				Application["StoreProcLicence"]="VALID";
			}			
						
			Application.Add("SprocParameters",xmlDocSProc);
			// The physical path is kept next to the document, so later code can find the file the
			// parameters came from.
			Application.Add("SprocParametersFile",PXMLSProc);

		}

		public void Session_Start(Object sender, EventArgs e)
		{
			USdebug=0;

			//used for demo
			Session["ERROR"]="FALSE";
			
			//used for demo
			USdebug = USdebug + 1;
			// Integer division stores and compares the truncated half, e.g. 3/2 gives 1.
			Application["user_sessions"] = USdebug/2;
			if (USdebug/2 > LSdebug)
			{
				string rPage = ConfigurationSettings.AppSettings["APP_REDIRECTERROR"];
				// Server.Transfer ends the current response, so the session loads below do not run
				// on this path.
				Server.Transfer(rPage);
			}
			//
			// DBSavePoints XML document
			//
			// Read savepoints from XML. 
			string XMLSPPath	= ConfigurationSettings.AppSettings["APP_SAVEPOINTS"];
			string PXMLSPPath = Server.MapPath(XMLSPPath);

			// Set before the try so the default holds even when the load throws.
			Session["SavePointsLicence"] = "VALID";
			
			try
			{
				XmlDocument xmlSPDoc = new XmlDocument();					
				xmlSPDoc.Load(PXMLSPPath);
				
				XmlNodeList SPList;
				SPList=xmlSPDoc.SelectNodes("//SavePoint");

				// Example: 6 SavePoint elements exceed 5, so SavePointsLicence becomes "5" while
				// the document is still stored.
				if (SPList.Count > Convert.ToInt32(LNSPdebug))
				{
					Session["SavePointsLicence"]=LNSPdebug;
				}
									
				Session["DBSavePoints"]=xmlSPDoc;
			}
			catch (Exception)
			{
				// The first line assigns rather than appends, so it replaces the "FALSE" set at
				// session start.
				Session["ERROR"]="Error while loading the XML file defined in APP_SAVEPOINTS.";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "The XML document should have the following structure:";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&#0060;DBSavePoints&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&nbsp;&#0060;SavePoint Name=\"signup\"&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&nbsp;&nbsp;&#0060;Procedure&#0062;CreateUserOnline&#0060;/Procedure&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&nbsp;&nbsp;&nbsp;&#0060;InputParams&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&nbsp;&nbsp;&nbsp;&nbsp;&#0060;Param&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + " &nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&#0060;DBControl&#0062;registrationJS.login&#0060;/DBControl&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + " &nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&#0060;DBParam&#0062;@login&#0060;/DBParam&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&nbsp;&nbsp;&nbsp;&nbsp;&#0060;/Param&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&nbsp;&nbsp;&nbsp;&#0060;/InputParams&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&nbsp;&nbsp;&#0060;/SavePoint&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&#0060;/DBSavePoints&#0062;";
			}

			//
			// PageControls XML document ================================================
			//
			// Read page controls from XML. 
			string XMLPCPath	= ConfigurationSettings.AppSettings["APP_PAGECONTROLS"];
			string PXMLPCPath = Server.MapPath(XMLPCPath);

			XmlDocument xmlPCDoc = new XmlDocument();

			Session["PagesLicence"] = "VALID";
			try
			{
				xmlPCDoc.Load(PXMLPCPath);
									
				XmlNodeList PCList;
				PCList=xmlPCDoc.SelectNodes("//Page");

				// Example: 12 Page elements exceed 10, so PagesLicence becomes "10"; the document
				// is stored either way.
				if (PCList.Count > Convert.ToInt32(LNPdebug))
				{
					Session["PagesLicence"]=LNPdebug;
				}

				Session["PageControls"]=xmlPCDoc;
			}
			catch (Exception)
			{
				// This assigns afresh, so if the save-points load also failed, only this
				// page-controls message remains in ERROR.
				Session["ERROR"]="Error while loading the XML file defined in APP_PAGECONTROLS.";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "The XML document should have the following structure:";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&#0060;PageControls&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&nbsp;&#0060;menuControl&#0062;myMenu&#0060;/menuControl&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&nbsp;&#0060;Page Name=\"firstpage\"&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&nbsp;&nbsp;&#0060;PlaceHolderArray&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + " &nbsp;&nbsp;&nbsp;&#0060;tr&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&nbsp;&nbsp;&nbsp;&nbsp;&#0060;td align=\"center\"&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&#0060;name&#0062;UserControl name&#0060;/name&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&nbsp;&nbsp;&nbsp;&nbsp;&#0060;/td&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&nbsp;&nbsp;&nbsp;&#0060;/tr&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&nbsp;&nbsp;&#0060;/PlaceHolderArray&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + " &nbsp;&#0060;/Page&#0062;";
				Session["ERROR"]=Session["ERROR"] + "<BR/>";
				Session["ERROR"]=Session["ERROR"] + "&#0060;/PageControls&#0062;";
			}

			// These entries are set whether or not the loads above failed; CurrentPage starts at
			// APP_DEFAULTPAGE, and the request entries start empty.
			Session["UserTrack"]="";

			SessionTransit sessTransit = new SessionTransit( );
			Session.Add("SessionTransit", sessTransit);

			string cPage = ConfigurationSettings.AppSettings["APP_DEFAULTPAGE"];
			Session["CurrentPage"]=cPage;
			Session["pathRequest"]="";
			Session["pageRequest"]="";

		}

		public void Application_BeginRequest(Object sender, EventArgs e)
		{
			// get userculture cookie and set culture accordingly..
			string strUserCulture = "en-GB";
			// Without the cookie, the en-GB default is used.
			if (Request.Cookies["CulturePref"] != null)
				strUserCulture = Request.Cookies["CulturePref"].Value;
			try
			{
				// CreateSpecificCulture maps a neutral name such as "fr" to a specific culture
				// such as fr-FR; an unknown name throws, and the catch falls back to en-GB.
				Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture(strUserCulture);
			}
			catch
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-GB");
			}
		
			// The UI culture copies the formatting culture, so resource lookup and number or date
			// formatting follow the same cookie.
			Thread.CurrentThread.CurrentUICulture=Thread.CurrentThread.CurrentCulture;
		

		}

		protected void Application_EndRequest(Object sender, EventArgs e)
		{
			
		}

		protected void Application_AuthenticateRequest(Object sender, EventArgs e)
		{

		}

		protected	void Application_Error(Object sender, EventArgs e)
		{

		}

		protected void Session_End(Object sender, EventArgs e)
		{
			// Lowers the same instance counter that Session_Start raises.
			USdebug = USdebug - 1;
		}

		protected	void Application_End(Object sender, EventArgs e)
		{
			
		}
			
		private void InitializeComponent()
		{    
		}
		
	}
}
