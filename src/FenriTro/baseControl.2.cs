using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace fenritro
{
	public class baseControl : System.Web.UI.UserControl
	{
		private void Page_Load(object sender, System.EventArgs e)
		{
		}

		/// <summary>
		/// The sender must be a Button, and the session must hold a SessionTransit under
		/// "SessionTransit", or the casts fail. The button's "paths" and "_page" attributes are
		/// forwarded.
		/// </summary>
		public void ClickAction(object sender, System.EventArgs e)
		{ 
			SessionTransit sess = (SessionTransit) Session["SessionTransit"]; 
			Button thisButton = (Button) sender; 
			sess.ClickAction(thisButton.Attributes["paths"], thisButton.Attributes["_page"]);
		}

		#region Web Form Designer generated code
		/// <summary>
		/// Page_Load is wired before base.OnInit raises Init.
		/// </summary>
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
		#endregion
	}
}
