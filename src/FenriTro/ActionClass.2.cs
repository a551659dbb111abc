/*
 * Declares four abstract page-handler hooks: two void callbacks taking an XML context string, and
 * two bool validators that return an error message through a ref string.
 */
using System.Web;
using System.Web.UI;
using System.Collections;
using System.Resources;
namespace fenritro
{
	public abstract class ActionClass
	{
		//Constructor
		public ActionClass()
		{

		}

		public abstract void doBeforeDisplay(string strXmlMCContext);
		public abstract bool validatePageBeforeSavePoints(Hashtable pageInputs,ref string strErrorMessage);
		public abstract bool validatePageAfterSavePoint(string strSavePointName,string strXMLMCContext,ref string strErrorMessage);
		public abstract void doAfterContextSave(string strXmlMCContext);
	}
}
