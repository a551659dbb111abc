using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;

namespace FenriTro{
public class DispatchRequest : System.Web.UI.Page 
{
	void Page_Load(object sender, EventArgs e)
	{
		// With neither parameter present, nothing is executed and the response stays empty.
		string strPath = Request.QueryString["path"];
		string strPage = Request.QueryString["page"]; 
		if (strPath != null)
		{
			//Place the path in a session variable and do a execute command.
			Session["pathRequest"]=strPath;
			//With a page too, the one execute below does both jumps.
			if (strPage == null)
				Server.Execute("displayCentral.aspx");
		}
		// The session values must be set before Server.Execute, because displayCentral.aspx runs
		// inside this request and reads them.
		if (strPage != null)
		{
			//Some links have only the goto page as parameters.
			Session["pageRequest"]= strPage;
			Server.Execute("displayCentral.aspx");
		}
		
		
	}
	
	override protected void OnInit(EventArgs e)
	{
		//
		// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			
		// 
		InitializeComponent();
		base.OnInit(e);
	}
	
	/// <summary>
	///		Required method for Designer support - do not modify
	///		the contents of this method with the code editor.
	/// </summary>
	private void InitializeComponent()
	{
		this.Load += new System.EventHandler(this.Page_Load);
	}
}
}
