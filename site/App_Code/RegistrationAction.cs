/*
 * Hooks the registration page into the save-point cycle. It notes in the session's SessionTransit
 * when the page is shown and when its inputs are saved. Before any save point runs, it refuses an
 * empty login or an invalid email. After each save point, it turns an error recorded for that save
 * point in the XML context into the message.
 */
using System.Collections;
using System.Web;
using System.Xml;
using FenriTro;

namespace FenriTroSite
{
	// The action class of the page registrationJS (PageControls.xml, action attribute).
	public class RegistrationAction : ActionClass
	{
		private static SessionTransit Transit()
		{
			return (SessionTransit)HttpContext.Current.Session["SessionTransit"];
		}

		protected override void DoBeforeDisplay(string strXmlMCContext)
		{
			Transit().StoreState("registrationShown", "registration page shown", "customdata");
		}

		protected override bool ValidatePageBeforeSavePoints(Hashtable pageInputs, out string strErrorMessage)
		{
			strErrorMessage = "";
			if ((string)pageInputs["login"] == "")
				strErrorMessage = "Please enter a login.";
			else if (!JMTools.EmailValidator.Valid((string)pageInputs["email"], true))
				strErrorMessage = "Please enter a valid email address.";
			return strErrorMessage == "";
		}

		protected override bool ValidatePageAfterSavePoint(string strSavePointName, string strXmlMCContext, out string strErrorMessage)
		{
			strErrorMessage = "";
			XmlDocument context = new XmlDocument();
			context.LoadXml(strXmlMCContext);
			XmlNode error = context.SelectSingleNode("//savepoint[@name='" + strSavePointName + "']/error");
			if (error != null)
				strErrorMessage = "The registration failed: " + (error["exceptionMessage"] ?? error).InnerText;
			return error == null;
		}

		protected override void DoAfterContextSave(string strXmlMCContext)
		{
			Transit().StoreState("registrationSaved", "registration inputs saved", "customdata");
		}
	}
}
