using System;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

 

namespace FenriTro{
public class BaseControl : System.Web.UI.UserControl
{
	private void Page_Load(object sender, System.EventArgs e)
	{
	}
	
	public void ClickAction(object sender,System.EventArgs e)
	{
		//We just call the same handler for all incoming events.
		SessionTransit ssTransit = (SessionTransit)Session["SessionTransit"];
		// The sender must be a Button carrying "paths" and "_page" attributes, or the cast throws.
		// Session must already hold SessionTransit.
		Button button =(Button)sender;

		ssTransit.ClickAction(button.Attributes["paths"],button.Attributes["_page"]);
	
	}
	

	override protected void OnInit(EventArgs e)
	{
		//
		// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			
		// 
		InitializeComponent();
		// InitializeComponent runs first so the Load handler is wired before base initialization.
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
