using System.Collections;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;

namespace fenritro
{
	/// <summary>
	/// Sizes one ArrayList slot per user path. The slots themselves are never filled here.
	/// </summary>
	public class ApplicationTransit
	{
		int nbUserPaths;
		ArrayList[] allLists;
		HttpApplicationState appObject;
		public ApplicationTransit(int nbPaths)
		{
			nbUserPaths = nbPaths;
			// Needs a live HttpContext, so it can only be constructed during a request.
			allLists =new ArrayList[nbPaths];
			//instantiate the server application object 
			appObject = HttpContext.Current.Application;
		}
	}
}
