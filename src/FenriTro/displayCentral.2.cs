using System;
using System.Xml;
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using System.Configuration;
using System.Resources;

namespace fenritro
{
	/// <summary>
	/// Web Forms page that builds its controls from the session's SessionTransit. It shows a debug
	/// footer and replaces the page with error text when configuration or licence checks fail.
	/// </summary>
	public class displayCentral : System.Web.UI.Page
    {
        // Declare web controls on the web form
        protected System.Web.UI.HtmlControls.HtmlForm Form = new System.Web.UI.HtmlControls.HtmlForm();
        protected System.Web.UI.WebControls.Table Table1 = new System.Web.UI.WebControls.Table();
        protected System.Web.UI.WebControls.PlaceHolder menuPlaceHolder = new System.Web.UI.WebControls.PlaceHolder();

        protected TextBox ctxtBox = new TextBox();

        // Label to display the path of the user
        protected Label PathLabel = new Label();

        // Web control used to store debugging information displayed in the footer of the page

        protected Table Footer = new Table();

        private bool isPathUpdated;

        // Hashtable containing the controls to display on the web form
        public Hashtable h;

        
        protected override void CreateChildControls()
        {
            // Put all controls in the form
            this.Controls.Add(Form);

            // Check if form method is GET and update overHTTP
            if((string)Session["FormMethod"] == "GET")
            {
                Form.Method = "GET";
            }

            // Put Placeholder containing buttons in the form
            Form.Controls.Add(this.menuPlaceHolder);

            // Put the table in the form
			Form.Controls.Add(Table1);

            // Put the footer in the form
            Form.Controls.Add(Footer);
            base.CreateChildControls();
        } // CreateChildControls

        /// <summary>
        /// Builds four footer rows and addresses them as Rows[0] to Rows[3], after clearing the
        /// footer, so a second call in the same request does not add rows.
        /// </summary>
        protected void updateFooter()
        {
            Footer.Rows.Clear();
            // Add rows to the footer
            Footer.Rows.Add(new TableRow());

            // Initialize the cell used to hold the debugging information

            TableCell cell = new TableCell();
            cell.ColumnSpan = 2;
            cell.Style["Color"] = "Black";
            cell.Style["Background-Color"] = "Gainsboro";

            // Put the cell in the table
            Footer.Rows[0].Cells.Add(cell);

            // Add a title
            Footer.Rows[0].Cells[0].Text = "<B>FrameControl debugging information</B>" + "<BR/>" + "<HR/>";

            //Second Row
            // Add rows to the footer
            Footer.Rows.Add(new TableRow());

            // Initialize the cell used to hold the debugging information
            TableCell labelCell = new TableCell();
            labelCell.Width = 100;
            labelCell.Style["Color"] = "Black";
            labelCell.Style["Background-Color"] = "Gainsboro";

            // Add text
            labelCell.Text = "<b> User navigation path:</b>";
            // Put the cell in the table
            Footer.Rows[1].Cells.Add(labelCell);


            // Initialize the cell used to hold the debugging information
            TableCell pathCell = new TableCell();
            pathCell.Width = 400;
            pathCell.Style["Color"] = "Black";
            pathCell.Style["Background-Color"] = "Gainsboro";

            // Put the cell in the table
            Footer.Rows[1].Cells.Add(pathCell);

            // Add the label containing the path of the user
            Footer.Rows[1].Cells[1].Controls.Add(PathLabel);

            // Third Row
            // Add rows to the footer
            Footer.Rows.Add(new TableRow());

            // Initialize the cell used to hold the debugging information
            TableCell xmldocHeaderCell = new TableCell();
            xmldocHeaderCell.ColumnSpan = 2;
            xmldocHeaderCell.Width = 100;
            xmldocHeaderCell.Style["Color"] = "Black";
            xmldocHeaderCell.Style["Background-Color"] = "Gainsboro";

            // Add text
            xmldocHeaderCell.Text = "<b> XML document in session:</b>";

            // Put the cell in the table
            Footer.Rows[2].Cells.Add(xmldocHeaderCell);

            // Fourth Row
            // Add rows to the footer
            Footer.Rows.Add(new TableRow());
            // Initialize the cell used to hold the debugging information
            TableCell cell3 = new TableCell();
            cell3.ColumnSpan = 2;
            cell3.Style["Color"] = "Black";
            cell3.Style["Background-Color"] = "Gainsboro";

            // Add text
            cell3.Text = HttpUtility.HtmlEncode(getMCContext());

            // Put the cell in the table
            Footer.Rows[3].Cells.Add(cell3);

        } // updateFooter

        public void Page_Load(object sender, System.EventArgs e)
        {
			// Check if the current page in the navigation path must change
			string pageToGo= Request.Params["pagename"];
        	
			// Without a posted pagename, the session keeps its earlier current page.
			if(pageToGo != null)
			{
				Session["currentPage"] = pageToGo;
			}

			if((string)Session["ClearPageCache"] == "YES")
			{
				Response.Buffer=true;  
				Response.ExpiresAbsolute = DateTime.Now;  
				Response.Expires = 0;  
				Response.CacheControl = "no-cache"; 
			}
        	
            // Check if no errors have been raised risen when initializing the application
            if((string)Session["ERROR"] == "FALSE")
            {
              // Check if a path jump has been requested
              string strJump = (string)Session["pathRequest"];
              // Assumes pathRequest was set to a string beforehand. A null here throws. An empty
              // string means no jump was requested.
              if(!strJump.Equals(""))
              {
                // Do the jump in the path
                 ((SessionTransit)Session["SessionTransit"]).jumpPath(strJump,"N");
                 
                 // Reset the value of the variable used in case of path jump
                 Session["pathRequest"] = "";
              } // if
        		
              // Check if a page request needs to be done
              string strPageRequest = (string)Session["pageRequest"];
              // Same rule as pathRequest: the value must not be null, and an empty string means no
              // jump.
              if(!strPageRequest.Equals(""))
              {
                // Do the page jump
                ((SessionTransit)Session["SessionTransit"]).JumpPage(strPageRequest);
                // Reset the value of the variable used in case of path jump
                Session["pageRequest"] = "";
              } // if
              h = new Hashtable();
              isPathUpdated = false;
 		        // Check if table has controls otherwise our session transit does not stop
  		      if(!Table1.HasControls())
  		      {
  			      this.updateControlArray();
  		      } // if
              // updateFooter clears the footer first, so building it again here leaves one footer.
              this.updateFooter();

              if((string)Session["BackButton"] == "NO")
              {
              	// Avoid the page being shown again from the browser cache
              	string CacheControlScript = 
              		"<script language=\"JavaScript\">window.history.forward(1);</script>";
              	
              	if(!IsStartupScriptRegistered("Startup"))
              		RegisterStartupScript("Startup", CacheControlScript);
              }

            } // if
           
        } // Page_load

        /// <summary>
        /// pageInputs is cleared and then refilled through ApplicationTransit.createXMLFlow for
        /// every control in h. The order follows Hashtable enumeration order, not display order.
        /// </summary>
        public string getPageXML(ref Hashtable pageInputs)
        {
          // Clear the Hashtable of controls from the preceding page
          pageInputs.Clear();
    	  string xmlResult = "<result>";
IDictionaryEnumerator en = h.GetEnumerator();
  		 while (en.MoveNext())
  		 {
  			xmlResult += ((ApplicationTransit)Application["ApplicationTransit"]).createXMLFlow((Control)h[en.Key], ref pageInputs);
   		 }
          // Close the result node
           xmlResult += "</result>";
          return xmlResult;
        } // getPageXML

        /// <summary>
        /// Reads Session["CurrentPage"], while Page_Load writes Session["currentPage"]. Session
        /// keys are case-insensitive, so both name the same value.
        /// </summary>
        public void updateControlArray()
        {
            // check if we have not previously filled up this table
            if(Table1.HasControls())
			{
				Table1.Rows.Clear();
				h.Clear();
                Footer.Rows.Clear();
                
                // Clear the form from the preceding buttons
                menuPlaceHolder.Controls.Clear();

			} // if
			// Use session transit instance object to create the placeholder
			// containing the controls to put on the web form
            string currentPage = (string)Session["CurrentPage"];

              // Appends the page to UserTrack only once per request. With "A" then "B" the track
              // grows to ">A>B".
              if (!isPathUpdated)
              {
               // Update in the path that the user on this page
                Session["UserTrack"] = Session["UserTrack"] + ">" + currentPage;
                isPathUpdated = true;
              } // if

              // Update the session transit to find out what layers are displayed 
              // and create the web form displaying these layers.
              ((SessionTransit)Session["SessionTransit"]).fillTable(this, ref Table1, ref this.menuPlaceHolder, ref h, currentPage);

              // Display debugging information
              string strServerTrace = System.Configuration.ConfigurationSettings.AppSettings["TRACE_CONTEXT"];
              if ( strServerTrace.Equals("ON") )
              {
                //  put the path in the footer
                PathLabel.Text = " User path = " +  HttpUtility.HtmlEncode((string)Session["UserTrack"]);
                this.Footer.Visible = true;
                this.updateFooter();
              } // if
              else
              {
                this.Footer.Visible = false;
              } // else

              // Store the object in session so as to be able to access the web form in case called back by a stored procedure
              Session["currentMainPage"] = this;
        } // updateControlArray

        protected override void Render(HtmlTextWriter writer)
        {
            string strValueTitle = (string)Session["Title"];
            writer.Write("<html><head>");
            // The title is written without encoding.
            writer.Write("<title>" + strValueTitle + "</title></head>");
            writer.Write("<body>");

            // We put the name of this page into a hidden field so as have this information 
            // available on return on the server.
            this.RegisterHiddenField("pagename", (string)Session["currentPage"]);
            bool isInError = false;
            // Each name below is checked through its "_DEFINED" application flag. Any value other
            // than "TRUE" holds error text, which is printed.
            ArrayList allApplicationObjects = new ArrayList(6);

            allApplicationObjects.Add("APP_ALLPATHS");
            allApplicationObjects.Add("APP_STOREDPROCEDURES");
            allApplicationObjects.Add("APP_SAVEPOINTS");
            allApplicationObjects.Add("APP_PAGECONTROLS");

            string strAppObject;

            string strAppObjectDefined ;
            bool firstErrorFound = true;
            foreach( Object objName in allApplicationObjects)
            {
              strAppObject =  objName.ToString();
              strAppObjectDefined = strAppObject + "_DEFINED";
              // Checks every missing configuration object, so all of them are listed together.
              if ( (string)Application[strAppObjectDefined] != "TRUE")
              {
               writer.Write((string)Application[strAppObjectDefined]);
 	           writer.Write("<BR/>");
               writer.Write("<HR/>");
               writer.Write("<BR/>");
               isInError = true;
               firstErrorFound = false;
              }
            }

            // Stays true only when all configuration objects are defined. The runtime error and
            // licence messages are skipped otherwise, because they depend on that configuration.
            if ( firstErrorFound )
            {
               if ( (string)Application["ERROR"] != "FALSE")
               {
                 writer.Write((string)Application["ERROR"]);
	             writer.Write("<BR/>");
                 writer.Write("<HR/>");
                 writer.Write("<BR/>");
                 isInError = true;
               }
              if ( (string)Session["ERROR"] != "FALSE")
              {
                 writer.Write((string)Session["ERROR"]);
	             writer.Write("<BR/>");
                 writer.Write("<HR/>");
                 writer.Write("<BR/>");
                 isInError = true;
               }
              // Any value other than "VALID" holds the licence limit, which is printed inside the
              // message.
              if ( (string)Application["StoreProcLicence"] != "VALID")
              { 
                writer.Write(" Your current licence is limited to ");
                writer.Write((string)Application["StoreProcLicence"]);
	            writer.Write(" stored procedures.");
 	            writer.Write("<BR/>");
                writer.Write(" Please change the content of your XML configuration files "); 
                writer.Write(" APP_STOREDPROCEDURES ");
                writer.Write("<HR/>");
                writer.Write("<BR/>");
                isInError = true;
              }
              if ( (string)Session["SavePointsLicence"] != "VALID")
              { 
                writer.Write(" Your current licence is limited to ");
                writer.Write((string)Session["SavePointsLicence"]);
	            writer.Write(" save points.");
 	            writer.Write("<BR/>");
                writer.Write(" Please change the content of your XML configuration files. "); 
                writer.Write(" APP_SAVEPOINTS ");
                writer.Write("<HR/>");
                writer.Write("<BR/>");
                isInError = true;
              }
              if ( (string)Session["PagesLicence"] != "VALID")
              { 
                writer.Write(" Your current licence is limited to ");
                writer.Write((string)Session["PagesLicence"]);
	            writer.Write(" pages.");
 	            writer.Write("<BR/>");
                writer.Write(" Please change the content of your XML configuration files. "); 
                writer.Write(" APP_PAGECONTROLS ");
                writer.Write("<HR/>");
                writer.Write("<BR/>");
                isInError = true;
              }
            }
            // Any error suppresses the whole form. Only the messages and the page skeleton are
            // sent.
            if ( !isInError )
            {
              base.Render(writer);
            }

            writer.Write("</body>");
                        writer.Write("</html>");
        } // Render

        /// <summary>
        /// Returns the current page's configuration node and the SessionTransit context inside
        /// &lt;xml&gt;&lt;result&gt;. Either part is left out when it is missing.
        /// </summary>
        public string getMCContext()
        {
          string strReturn = "";
          	
			//From the attribute list retrieve the XML page matching this page name 
          XmlDocument doc = (XmlDocument)Session["PageControls"];
 			string page = (string)Session["CurrentPage"];
 			// A missing current page becomes an empty string. An empty name matches no page, so no
 			// page node is added.
 			string pageName = page == null ? "" : page;

            // Get the page node matching to the page name
			XmlNode pageNode = null;
			// Throws if the PageControls document is not in session. The first page with a
			// matching Name wins.
			foreach (XmlNode candidate in doc.DocumentElement.SelectNodes("//Page[@Name]"))
			{
				if (candidate.Attributes["Name"].Value == pageName)
				{
					pageNode = candidate;
					break;
				}
			}

            strReturn += "<xml>";
            strReturn += "<result>";

            if ( pageNode != null)
            {
              strReturn += pageNode.OuterXml;
            }
            
            // Output the current context
            SessionTransit myTransit = (SessionTransit) Session["SessionTransit"];
            if ( myTransit != null)
            {
              strReturn += myTransit.MCContext.OuterXml;
            }
            strReturn += "</result>";

            strReturn += "</xml>";
          return strReturn;
        }

  } // displayCentral
} // fenritro
