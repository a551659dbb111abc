/*
 * Gathers values from a control tree into an XML fragment and a lookup table. The constructor
 * sizes an array of lists by the path count and takes the current application state. createXMLFlow
 * walks children depth-first, reading text boxes, check boxes and list selections.
 */
using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace fenritro
{
	public class ApplicationTransit
	{
		int nbUserPaths;
		ArrayList[] allLists;
		HttpApplicationState appObject;
		public ApplicationTransit(int nbPaths)
		{
			nbUserPaths = nbPaths;
			allLists =new ArrayList[nbPaths];
			//instantiate the server application object 
			appObject = HttpContext.Current.Application;
		}

		// Returns one <item dbcontrol="ID">value</item> per input control under ctrl and puts ID -> value into pageInputs.
		public string createXMLFlow(Control ctrl, ref Hashtable pageInputs)
		{
			string xmlResult = "";
			foreach (Control child in ctrl.Controls)
			{
				string strValue = null;
				if (child is TextBox)
				{
					strValue = ((TextBox)child).Text;
				}
				else if (child is CheckBox)
				{
					strValue = ((CheckBox)child).Checked.ToString();
				}
				else if (child is ListControl)
				{
					strValue = ((ListControl)child).SelectedValue;
				}
				// Controls without an ID add nothing, yet their children are still searched.
				if (strValue != null && child.ID != null)
				{
					xmlResult += "<item dbcontrol=\"" + System.Security.SecurityElement.Escape(child.ID) + "\">" + System.Security.SecurityElement.Escape(strValue) + "</item>";
					// A repeated ID overwrites the table entry while the XML keeps both items.
					pageInputs[child.ID] = strValue;
				}
				xmlResult += createXMLFlow(child, ref pageInputs);
			}
			return xmlResult;
		}
	}
}
