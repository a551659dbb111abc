using System;
using System.IO;
using System.Collections;
using System.Data.SqlClient;
using System.Xml;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

 

namespace FenriTro{
/// <summary>
/// A page built in code: a form holding the menu, the generated table and a debug footer, all
/// filled from SessionTransit.
/// </summary>
public class DisplayCentral : System.Web.UI.Page {
	//These controls are the one creating our layout,remember that ASP.NET creates a special
	//layout on the servers based on user agents (wap/pc/xml)
	private HtmlForm  Form = new HtmlForm();
	private Table Table1 = new Table();  //Instead of the normal DataGrid we make a generic table.
	
	private PlaceHolder menuPlaceHolder = new PlaceHolder();
	private TextBox ctxtBox = new TextBox();
	private Label PathLabel = new Label();
	private Table Footer = new Table();
	/// <summary>
	/// Ensures one request appends the current page to UserTrack only once.
	/// </summary>
	private bool isPathUpdated;
	private Hashtable h;  //holds our controls in an array based on the ctrl_name property,we use the hastmethod in UpdateControlArray
	                      //where we catch when adding a control.


	//If you subclass displayCentral and want to use different controls,we recommend overriding the createChildControls event,but first call our
	//with base.createchild,and then add your controls.
	override protected void CreateChildControls()
	{
		this.Controls.Add(Form);
		if ((string)Session["FormMethod"]=="GET")
		{
			Form.Method="GET";
		}
		Form.Controls.Add(menuPlaceHolder);
		Form.Controls.Add(Table1);
		Form.Controls.Add(Footer);
		// The order of the Adds above is the order of rendering: menu, table, footer.
		base.CreateChildControls();
	 
	}

	protected void UpdateFooter()
	{
		//The footer gives us control information,it hows layout and what variables are stored.
		//It is built anew each time, so a second call in the same request does not add rows.
		Footer.Rows.Clear();
		// Rows[0] to Rows[3] below rely on the rows being added in this order after the clear.
		Footer.Rows.Add(new TableRow());
		TableCell c1 = new TableCell();
		c1.ColumnSpan=2;
		c1.Style["Color"]= "Black";
		c1.Style["Background-Color"]="Gainsboro";
		Footer.Rows[0].Cells.Add(c1);
		 
		Footer.Rows[0].Cells[0].Text="<B>FrameControl debugging information</B><BR/><HR/>";
		
		Footer.Rows.Add(new TableRow());
		TableCell c2 = new TableCell();
		c2.Width=100;
		c2.Style["Color"]= "Black";
		c2.Style["Background-Color"]="Gainsboro";
		c2.Text= "<b> User navigation path:</b>";		
		Footer.Rows[1].Cells.Add(c2);
 
		TableCell c3 = new TableCell();
		c3.Width=400;
		c3.Style["Color"]= "Black";
		c3.Style["Background-Color"]="Gainsboro";
		Footer.Rows[1].Cells.Add(c3);
		 
		Footer.Rows[1].Cells[1].Controls.Add(PathLabel);
 
		Footer.Rows.Add(new TableRow());
		TableCell c4 = new TableCell();
		c4.ColumnSpan=2;
		c4.Width=100;
		c4.Style["Color"]= "Black";
		c4.Style["Background-Color"]="Gainsboro";
		c4.Text= "<b> XML document in session:</b>";		
		Footer.Rows[2].Cells.Add(c4);
 
		Footer.Rows.Add(new TableRow());
		TableCell c5 = new TableCell();
		c5.ColumnSpan=2;
		c5.Style["Color"]= "Black";
		c5.Style["Background-Color"]="Gainsboro";
		// Encoded so the XML shows as text instead of being parsed as markup.
		c5.Text = System.Web.HttpUtility.HtmlEncode(GetXmlContext());
		Footer.Rows[3].Cells.Add(c5);
		
	}

	public void Page_Load(object sender, EventArgs e)
	{
		//Runs before any events are created
		
		//This is the only point we know if there is some new value in the querystring that should determine what page we go to.
		string strPage = Request.Params["pagename"];
		// The value comes from the hidden field registered in Render, so a postback carries the
		// page that was shown.
		if (strPage != null)
		{
			//Lets store the pagename in session.Note however that the page isn't updated until the last session get stored (AFTER initialization has moved us to another page.
			Session["currentPage"]=strPage;
		}
		
		
		//Prevents history from flowing backwards.
		if ((string)Session["ClearPageCache"]=="YES")
		{

			Response.Buffer=true;
			Response.ExpiresAbsolute =System.DateTime.Now;
			Response.Expires = 0;
			Response.CacheControl="no-cache";
		}
		
		// Runs only when ERROR is exactly "FALSE". pathRequest and pageRequest must then hold
		// strings, with "" meaning none, since Equals on null throws.
		if ((string)Session["ERROR"] == "FALSE")
		{
			//We need to check if a user happend to request a jump to another page at session start.
			string PathRequest;
			PathRequest =(string) Session["pathRequest"];
			if (!PathRequest.Equals(""))
			{
				((SessionTransit)Session["SessionTransit"]).JumpPath(PathRequest,"N");

				// Reset so the jump happens once. When both are set, the path jump runs before the
				// page jump.
				Session["pathRequest"] = "";
			}
			string PageRequest;
			PageRequest =(string) Session["pageRequest"];
			if (!PageRequest.Equals(""))
			{
				((SessionTransit)Session["SessionTransit"]).JumpPage(PageRequest);
				Session["pageRequest"] = "";
			}
		
			//We store the controls created at last page view.
			h = new Hashtable();
			isPathUpdated=false;
	

			
			// Table1 is new on each request, so this normally runs on every load.
			if (!Table1.HasControls() )// Some events can cause this 
			{
				UpdateControlArray();
			}
			// Rows.Clear inside UpdateFooter keeps a second call this request from doubling the
			// footer.
			UpdateFooter();  

			//User can do pullback here.
			if ((string)Session["BackButton"]=="NO")  //This way a back button press,will result in continued forward navigation.
			{
				//We stop IE design mode backwards navigation.This method works on all browses so its better and
				//simpler to use on all clients.
				String csname1 = "Startup";

				// Check to see if the startup script is already registered.
				string myScript = "<script language=\"JavaScript\">window.history.forward(1);</script>";
				if (!this.IsStartupScriptRegistered(csname1))
				{
				RegisterStartupScript(csname1, myScript);

			  }
			}

		}
	}
	


	//This Function calculates the collected page values in the standard FC flow XML format
	//Suitable for input to a stored proc.
	public string GetPageXml(ref Hashtable pageInputs)
	{
		// Cleared first so the table holds only this page's inputs. Hashtable key order is
		// unspecified, so item order across flows may vary.
		pageInputs.Clear();
		
		string strPageXml;
		strPageXml = "<result>";
		foreach(Object key in h.Keys)
		{
			//We call the createXmlFlow method on each FormFlow detected in postback.
			//We extract input controls in a hashtable for others to use,look in SessionTransit.
			strPageXml=strPageXml + ((ApplicationTransit)Application["ApplicationTransit"]).CreateXmlFlow ((Control)h[key],ref pageInputs);
		}		
		// Example: <result><item dbcontrol="qty">5</item></result>.
		strPageXml=strPageXml + "</result>";
		return strPageXml;

		
	}
	
	public void UpdateControlArray()
	{
		//Call only if we want to generate a new set of controls based on what the
		//stored procedure tells us,not what the user selected
		
		string currentPage;
		//Delete old displaycentral controls, since they will be created new one below.
		if (Table1.HasControls())
		{
			// Clearing happens only when the table already holds controls.
			Table1.Rows.Clear();
			//We manually destroy all controls in the h array in memory,the struct is just a reference.
			h.Clear();
			Footer.Rows.Clear();
			menuPlaceHolder.Controls.Clear();
		}

		
		//The page control should have set the current page at this point,we need to update the user
		//navigation log in  in the event of a new page only.
		currentPage = (string)Session["CurrentPage"];
		// Session keys ignore case, so "CurrentPage" reads what Page_Load stored as "currentPage".
		if (!isPathUpdated)
		{
			// From an empty track, "home" gives ">home", then "orders" gives ">home>orders".
			Session["UserTrack"] = Session["UserTrack"] + ">" + currentPage;
			isPathUpdated=true;
		}	

		//Lets call the transit object to generate all controls for us calculated based on the current path and page

			
		((SessionTransit)Session["SessionTransit"]).FillTable(this,ref Table1,ref menuPlaceHolder,ref h,currentPage);

		
		//Check if TRACE_CONTEXT is activated in web.config,we wish then do special debug output.
		string strTrace = System.Configuration.ConfigurationSettings.AppSettings["TRACE_CONTEXT"];
		// Only the exact, case-sensitive "ON" enables the trace footer.
		if("ON".Equals(strTrace))
		{
			//We only show it only if its set.
			PathLabel.Text = " User path = " + Session["UserTrack"];
			Footer.Visible=true;
			UpdateFooter();
		}
		else
		{
			Footer.Visible=false;
		}
        
		// Keeps this page instance in session for code that runs later.
		Session["currentMainPage"]=this;

	}	
	
	override protected void Render(HtmlTextWriter writer)
	{
		// We add simple html syntax support to this class.

		string strTitle=(string)Session["Title"];
		writer.Write ("<html><head>");
		writer.Write ("<title>" + strTitle + "</title></head>");
		writer.Write("<body>");
		
		//We register the page control in a hidden field.If new page is ordered,
		//this is what decides what page we are going to.
		
		RegisterHiddenField("pagename",(string)Session["currentPage"]);
	
		bool anyErrors=false;
		ArrayList appKeys = new ArrayList();
		appKeys.Add("APP_ALLPATHS");
		appKeys.Add("APP_STOREDPROCEDURES");
		appKeys.Add("APP_SAVEPOINTS");
		appKeys.Add("APP_PAGECONTROLS");
		bool allDefined=true;
		
		foreach(Object appkey in appKeys)
		{
			string keyword= appkey.ToString();
			string ckeyword= keyword + "_DEFINED";
			// Each key needs "<key>_DEFINED" equal to "TRUE", for example APP_SAVEPOINTS_DEFINED.
			// Otherwise that value is written out as the message.
			if ((string) Application[ckeyword]!="TRUE")
			{
				writer.Write ((string)Application[ckeyword]);
				writer.Write("<BR/>");
				writer.Write ("<HR/>");
				writer.Write("<BR/>");
				anyErrors=true;
				allDefined=false;
			}
		}
		//Errormessages from the FC framwork.
		if (allDefined)
			//If any of the xml settings failed,we do not want to show this msg.
		{

			// Anything but exactly "FALSE", including null, counts as an error.
			if ((string)Application["ERROR"]!="FALSE")
			{


				writer.Write((string)Application["ERROR"]);
				writer.Write("<BR/>");
				writer.Write("<HR/>");
				writer.Write("<BR/>");
				anyErrors=true;
			}
			//Error from the SessionTransit component
			if ((string)Session["ERROR"] != "FALSE")
			{

				writer.Write ((string)Session["ERROR"]);
				writer.Write("<BR/>");
				writer.Write ("<HR/>");
				writer.Write("<BR/>");
				anyErrors=true;
			}

		}
		 // When any error was written, the page body is left out and only the messages appear.
		 if (!anyErrors)
		{ 
		
		base.Render(writer);
		}
		writer.Write("</body>");
		
		writer.Write("</html>");		
 
		
	}
	 public string GetXmlContext()
	{
		//We create a snapshot of the current page variable context,this is used both for
		//displaying the variables in the footer and actually does get the actual Xml Page
		//structure,it can be served to a XSLT at any time for transformatio
		string strResult;
		strResult="";
		XmlDocument pagedoc ;

		pagedoc = (XmlDocument)(Session["PageControls"]);
		string page=(string)Session["CurrentPage"] ;
		// Quoting through XPathLiteral keeps a quote in the page name from breaking the query.
		string strPage =@"//Page[@Name="+ XPathLiteral(page) +"]";
		// Session["PageControls"] must hold a loaded document, or this throws.
		XmlNode pageNode = pagedoc.DocumentElement.SelectSingleNode(strPage);

		strResult =strResult + "<xml>";
		strResult = strResult + "<result>";
		if (pageNode != null)
			strResult =strResult +  pageNode.OuterXml;	
		SessionTransit stran= (SessionTransit)Session["SessionTransit"];
		if (stran != null)
			strResult = strResult +  stran.GetMCContext().OuterXml;
		strResult = strResult + "</result>";
		strResult =strResult +  "</xml>";
		return  strResult;
	}

	//Quotes a value as an XPath string literal.
	private static string XPathLiteral(string value)
	{
		if (value == null)
			return "''";
		// "abc" becomes 'abc'.
		if (value.IndexOf('\'') < 0)
			return "'" + value + "'";
		// O'Neil becomes "O'Neil".
		if (value.IndexOf('"') < 0)
			return "\"" + value + "\"";
		// a'b"c becomes concat('a',"'",'b"c'), because no single quote style can enclose both.
		return "concat('" + value.Replace("'", "',\"'\",'") + "')";
	}

}
}
