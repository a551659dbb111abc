using System.Collections;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
 

namespace FenriTro{
public class ApplicationTransit {
	private int nbUserPaths;
	private ArrayList[] allLists ;
	private HttpApplicationState appObject;
	
	public ApplicationTransit(int nbPaths){
		nbUserPaths = nbPaths;
		//We make an arraylist reference for each path.
		allLists= new ArrayList[nbPaths];
		appObject = HttpContext.Current.Application;
	}
}
}
