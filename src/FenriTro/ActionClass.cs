/*
 * Declares four protected hooks that a page's action class overrides. ActionClassContainer calls
 * them by name through reflection, so renaming them breaks those calls.
 */
using System.Collections;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;

namespace FenriTro{
public abstract class ActionClass{
	
	protected abstract void DoBeforeDisplay(string strXmlMCContext);
	protected abstract bool ValidatePageBeforeSavePoints(Hashtable pageInputs,out string strErrorMessage);
	protected abstract bool ValidatePageAfterSavePoint(string strSavePointName,string strXmlMCContext,out string strErrorMessage);
	protected abstract void DoAfterContextSave(string strXmlMCContext);

}
}
