namespace FenriTro
{
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Collections;
	using System.Configuration;
	using System.Security;
	using System.Security.Principal;
	using System.Web;
	using System.Web.Security;
	using System.Xml;
	using System.Data.SqlClient;
	
	/// <summary>
	/// Summary description for Global.
	/// </summary>
	public class Global : System.Web.HttpApplication
	{
		/// <summary>
		/// Created once in Application_Start and shared through application state under
		/// "ActionClasses".
		/// </summary>
		private ActionClassContainer theContainer;
		public Global()
		{
			InitializeComponent();
		}	
		/// <summary>
		/// Runs once per application domain; whatever it stores in Application is shared by every
		/// session and request.
		/// </summary>
		public void Application_Start(Object sender, EventArgs e)
		{
			//initializes the container of all the action classes
			theContainer=new ActionClassContainer();
			Application.Add("ActionClasses",theContainer);
			// Becomes false if any of the four keys is missing, so no XML file is loaded until all
			// four are configured.
			bool ready=true;
			//first, insert error vars
			ArrayList keyList=new ArrayList();
			keyList.Add("APP_ALLPATHS");
			keyList.Add("APP_STOREDPROCEDURES");
			keyList.Add("APP_SAVEPOINTS");
			keyList.Add("APP_PAGECONTROLS");
			// For each key, Application["<key>_DEFINED"] holds either "TRUE" or a message naming
			// the missing Web.config key.
			foreach(object thisKey in keyList){
				string thisKeyStr=thisKey.ToString();
				string thisDefinedKey=thisKeyStr+"_DEFINED";
				// An empty value counts as missing, the same as an absent key.
				if(ConfigurationSettings.AppSettings[thisKeyStr]=="" || ConfigurationSettings.AppSettings[thisKeyStr]==null){		
					Application[thisDefinedKey]="Please add a key "+thisKeyStr+" with value set to your XML document path in Web.Config";
					ready=false;
				} else {
					Application[thisDefinedKey]="TRUE";
				}		
			}
			// ERROR starts as "FALSE" and is replaced by an HTML message only when the paths file
			// or the stored procedures file fails to load.
			if(ready){
				Application["ERROR"]="FALSE";
				/*1 - We insert the XML file named "AllPaths.xml"*/
				
				//parses the XML file based on the key set in Web.config
				string appSettingKey=ConfigurationSettings.AppSettings["APP_ALLPATHS"];
				string mappedFileName=Server.MapPath(appSettingKey);
				XmlDocument paths=new XmlDocument();
				//if the XML file is well formed
				try{
					// The file must be loaded before anything is stored, so "userPaths" and
					// "ApplicationTransit" are set only when the file is well formed.
					paths.Load(mappedFileName);
					Application["userPaths"]=paths;
					//gets all the Path element in the XML document
					XmlNodeList theNodes = paths.DocumentElement.SelectNodes("//Path");
					//a container for all the Application Transit parameters
					ApplicationTransit aTransit=new ApplicationTransit(theNodes.Count);
					// ApplicationTransit is sized from the number of Path elements anywhere in the
					// document, e.g. three Path elements give a size of 3.
					Application.Add("ApplicationTransit",aTransit); //stocker dans l'application
				} catch(FileNotFoundException){
					Application["ERROR"]="The file defined in APP_ALLPATHS was not found.";
				} catch(XmlException){
					Application["ERROR"]="Error while loading the XML file defined in APP_ALLPATHS.";
					Application["ERROR"]+="<BR/>";
					Application["ERROR"]+="The XML document should have the following structure:";
					Application["ERROR"]+="<BR/>";
					Application["ERROR"]+="&#0060;AllPaths&#0062;";
					Application["ERROR"]+="<BR/>";
					Application["ERROR"]+="   &#0060;Path number=\"0\" Name=\"default\"&#0062;";
					Application["ERROR"]+="<BR/>";
					Application["ERROR"]+="       &#0060;Page Name=\"firstpage\"/&#0062;";
					Application["ERROR"]+="<BR/>";
					Application["ERROR"]+="   &#0060;/Path&#0062;";
					Application["ERROR"]+="<BR/>";
					Application["ERROR"]+="&#0060;/AllPaths&#0062;";
				}
				
				/*2 - We insert the XMl file named StoredProceduresData.xml*/
				//gets the key located ins web.config about the stored procedures
				appSettingKey=ConfigurationSettings.AppSettings["APP_STOREDPROCEDURES"];
				string sprocMappedFile=Server.MapPath(appSettingKey);	
				XmlDocument sprocParams=new XmlDocument();
				//loads the XML file			
				try{
				sprocParams.Load(sprocMappedFile);
				// Stores both the parsed document and its mapped physical path, under
				// "SprocParameters" and "SprocParametersFile".
				Application.Add("SprocParameters",sprocParams);
				Application.Add("SprocParametersFile",sprocMappedFile);
				} catch(FileNotFoundException){
					Application["ERROR"]="The file defined in APP_STOREDPROCEDURES was not found.";
				} catch(XmlException){
					Application["ERROR"]="Error while loading the XML file defined in APP_STOREDPROCEDURES.";
				}
			}
		}
		public void Session_Start(Object sender, EventArgs e)
		{	
			// Starts as "FALSE"; a failure in the page-controls file overwrites any message from
			// the save-points file, so only the last error remains.
			Session["ERROR"]="FALSE";
			//Loads the XML representing the Save Point on the database
			string appSettingKey=ConfigurationSettings.AppSettings["APP_SAVEPOINTS"];
				
			string mappedFileName=Server.MapPath(appSettingKey);
			XmlDocument paths;
			//check validity of XML file
			try{
				// The document is stored in the session only after a successful load, so
				// "DBSavePoints" stays unset when loading fails.
				paths=new XmlDocument();
				paths.Load(mappedFileName);
				Session["DBSavePoints"]=paths;				
			} catch(FileNotFoundException){
				Session["ERROR"]="The file defined in APP_SAVEPOINTS was not found.";					
			} catch(XmlException){
				Session["ERROR"]="Error while loading the XML file defined in APP_SAVEPOINTS.";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="The XML document should have the following structure:";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&#0060;DBSavePoints&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&nbsp;&#0060;SavePoint Name=\"signup\"&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&nbsp;&nbsp;&#0060;Procedure&#0062;CreateUserOnline&#0060;/Procedure&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&nbsp;&nbsp;&nbsp;&#0060;InputParams&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&nbsp;&nbsp;&nbsp;&nbsp;&#0060;Param&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+=" &nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&#0060;DBControl&#0062;registrationJS.login&#0060;/DBControl&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+=" &nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&#0060;DBParam&#0062;@login&#0060;/DBParam&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&nbsp;&nbsp;&nbsp;&nbsp;&#0060;/Param&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&nbsp;&nbsp;&nbsp;&#0060;/InputParams&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&nbsp;&nbsp;&#0060;/SavePoint&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&#0060;/DBSavePoints&#0062;";
			}
			
			/*2- We insert the XML file named "PageControls.xml*/
			appSettingKey=ConfigurationSettings.AppSettings["APP_PAGECONTROLS"];
			
			mappedFileName=Server.MapPath(appSettingKey);
			XmlDocument controls=new XmlDocument();
			try{
				//parses the XML file that describes the controls used in each page	
				//so that it seems like a tableau.
				controls.Load(mappedFileName);
				// Each session gets its own copy of the page-control document, read from disk at
				// session start.
				Session["PageControls"]=controls;
			} catch(FileNotFoundException){
				Session["ERROR"]="The file defined in APP_PAGECONTROLS was not found.";
			} catch(XmlException){
				Session["ERROR"]="Error while loading the XML file defined in APP_PAGECONTROLS.";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="The XML document should have the following structure:";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&#0060;PageControls&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&nbsp;&#0060;menuControl&#0062;myMenu&#0060;/menuControl&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&nbsp;&#0060;Page Name=\"firstpage\"&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&nbsp;&nbsp;&#0060;PlaceHolderArray&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+=" &nbsp;&nbsp;&nbsp;&#0060;tr&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&nbsp;&nbsp;&nbsp;&nbsp;&#0060;td align=\"center\"&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&#0060;name&#0062;UserControl name&#0060;/name&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&nbsp;&nbsp;&nbsp;&nbsp;&#0060;/td&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&nbsp;&nbsp;&nbsp;&#0060;/tr&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&nbsp;&nbsp;&#0060;/PlaceHolderArray&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+=" &nbsp;&#0060;/Page&#0062;";
				Session["ERROR"]+="<BR/>";
				Session["ERROR"]+="&#0060;/PageControls&#0062;";
			}		
			// Navigation state starts empty, and the current page starts at the APP_DEFAULTPAGE
			// setting.
			Session["UserTrack"]="";
			//creates and stores a SessionTransit object
			SessionTransit sTransit=new SessionTransit();
			Session.Add("SessionTransit",sTransit);
			string appSetting=ConfigurationSettings.AppSettings["APP_DEFAULTPAGE"];
			//quel est le default Page ?
			Session["CurrentPage"]=appSetting;
			Session["pathRequest"]="";
			Session["pageRequest"]="";
		}
		public void Application_BeginRequest(Object sender, EventArgs e) { 
			
			// Used when there is no CulturePref cookie.
			string culture="en-GB";
			if(Request.Cookies["CulturePref"]!=null){
				culture=Request.Cookies["CulturePref"].Value;
			}
			// CreateSpecificCulture turns a neutral name into a specific culture, e.g. "fr" gives
			// "fr-FR"; an unknown name throws and falls back to en-GB.
			try{
				System.Threading.Thread.CurrentThread.CurrentCulture=System.Globalization.CultureInfo.CreateSpecificCulture(culture);
			} catch{
				System.Threading.Thread.CurrentThread.CurrentCulture=new System.Globalization.CultureInfo("en-GB");
				//default culture if cookie contains an undefined culture
			}
			// UI culture always follows the formatting culture, so resource lookup and number or
			// date formatting agree.
			System.Threading.Thread.CurrentThread.CurrentUICulture=System.Threading.Thread.CurrentThread.CurrentCulture;
		}
		#region Web Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion
	}
}
