using System.Collections;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
 

namespace FenriTro{
public class ApplicationTransit {
	private int nbUserPaths;
	/// <summary>
	/// Holds nbPaths null references; no lists are created here.
	/// </summary>
	private ArrayList[] allLists ;
	private HttpApplicationState appObject;
	
	public ApplicationTransit(int nbPaths){
		nbUserPaths = nbPaths;
		//We make an arraylist reference for each path.
		allLists= new ArrayList[nbPaths];
		// Must be constructed during a request, because it reads HttpContext.Current.
		appObject = HttpContext.Current.Application;
	}

	//Walks the controls under ctrl and returns one <item dbcontrol="ID">value</item> per input control,
	//the values also go into pageInputs by ID.
	public string CreateXmlFlow(Control ctrl, ref Hashtable pageInputs){
		string strXml = "";
		foreach (Control child in ctrl.Controls){
			string strValue = null;
			// CheckBox yields "True" or "False", and ListControl yields an empty string when
			// nothing is selected.
			if (child is TextBox)
				strValue = ((TextBox)child).Text;
			else if (child is CheckBox)
				strValue = ((CheckBox)child).Checked.ToString();
			else if (child is ListControl)
				strValue = ((ListControl)child).SelectedValue;
			// A control without ID is left out, but its children are still walked. For a TextBox
			// "qty" holding 5, this gives <item dbcontrol="qty">5</item>. A repeated ID adds a
			// second item and overwrites the pageInputs entry.
			if (strValue != null && child.ID != null){
				strXml = strXml + "<item dbcontrol=\"" + System.Security.SecurityElement.Escape(child.ID) + "\">" + System.Security.SecurityElement.Escape(strValue) + "</item>";
				pageInputs[child.ID] = strValue;
			}
			strXml = strXml + CreateXmlFlow(child, ref pageInputs);
		}
		return strXml;
	}
}
}
