using System;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections;
using System.Resources;
namespace fenritro
{
	public class ActionClassContainer
	{
		//Declare variables
		private Hashtable actionClassObjects;
		private Hashtable actionClassTypes;
		private HttpSessionState sessionObject;

		//Constructor
		public ActionClassContainer()
		{
           actionClassObjects = new Hashtable();
           actionClassTypes =  new Hashtable(); 
		}

		/// <summary>
		/// Loads strActionClassName from this assembly only and keeps one instance per page. A
		/// second call for a page that already has one returns false and leaves the existing
		/// instance in place.
		/// </summary>
		public bool instantiateActionClass(string strActionClassName, string strPage)
		{
          Assembly assembly;
          object objActionClass;
          Type typeActionClass;
          bool blnReturnedValue;
          // disposeActionClass clears both tables, so a disposed page can get its handler again.
          if(this.actionClassObjects[strPage] == null)
          {
            // Dynamically create the class
            assembly= Assembly.GetExecutingAssembly();
            try
            {
			  //Create an instance of the class 
			  typeActionClass = assembly.GetType(strActionClassName);
			  // A name not found in this assembly gives a null type, and this call throws. The
			  // catch below turns that into the session ERROR text.
			  objActionClass = Activator.CreateInstance(typeActionClass);

			  //Add the object and  class name to the collections
              this.actionClassObjects.Add(strPage,objActionClass);
              this.actionClassTypes.Add(strPage,strActionClassName);      
	 		  blnReturnedValue = true;
            }
            catch(Exception)
            {
				this.sessionObject = HttpContext.Current.Session;
				// Overwrites any earlier session ERROR value. Render shows any value other than
				// "FALSE" in place of the page.
				this.sessionObject["ERROR"] = "The ActionClass " + strActionClassName + 
											" could not be instantiated.";
				this.sessionObject["ERROR"] += "The action attribute of the Page node should be: ";
				this.sessionObject["ERROR"] += " action=\"namespace.className\". ";
				blnReturnedValue = false;
            }
          }
          else
          {
            return false;
          }

          return blnReturnedValue;			
		}

		/// <summary>
		/// Hashtable.Remove does nothing for a missing key, so this returns true even when no
		/// handler was registered for the page.
		/// </summary>
		public bool disposeActionClass(string strPage)
		{
          bool blnReturnedValue = true;
          try
          {
			//Remove the action class from the application object
            this.actionClassObjects.Remove(strPage);
            this.actionClassTypes.Remove(strPage);
          }
          catch(Exception)
          {
            blnReturnedValue = false;
          }
          return blnReturnedValue;
		}

        /// <summary>
        /// A page without an instantiated handler is skipped silently.
        /// </summary>
        public void doBeforeDisplay(string strPage, string strXmlMCContext)
        {
		    //Get the class instance for a page name
		    object objActionClass = this.actionClassObjects[strPage];
			//Get the class type for a page name
		    string strActionClassName =(string) this.actionClassTypes[strPage];
		    if(objActionClass != null)
		    {
				//Create an instance of the caller class
				Assembly assembly = Assembly.GetExecutingAssembly();
				Type typeActionClass = assembly.GetType(strActionClassName);
			
				//Invoke method 
				BindingFlags bindingAttr = BindingFlags.DeclaredOnly | BindingFlags.Instance | 
										   BindingFlags.Public | BindingFlags.NonPublic;
				object[] objArgs =  {strXmlMCContext};
				typeActionClass.InvokeMember("doBeforeDisplay", bindingAttr | BindingFlags.InvokeMethod, 
											 null, objActionClass, objArgs);
		    }
        }

        /// <summary>
        /// A page with no handler counts as valid.
        /// </summary>
        public bool validatePageBeforeSavePoints(string strPage, Hashtable pageInputs, ref string strErrorMessage)
        {
			//Get the class instance
			object objActionClass = this.actionClassObjects[strPage];
            //Get the saved type for page name
		    string strActionClassName =(string) this.actionClassTypes[strPage];
		    if(objActionClass != null)
		    {
				//Create an instance of the class
				Assembly assembly = Assembly.GetExecutingAssembly();
				Type typeActionClass = assembly.GetType(strActionClassName);
				
				//Invoke method 
				BindingFlags bindingAttr = BindingFlags.DeclaredOnly | BindingFlags.Instance | 
										   BindingFlags.Public | BindingFlags.NonPublic;
				// The message goes in by value inside objArgs. The handler's ref assignment is
				// written back into objArgs[1], and that is copied out afterwards.
				object[] objArgs = {pageInputs,strErrorMessage};
 				object objReturn = typeActionClass.InvokeMember("validatePageBeforeSavePoints", bindingAttr | BindingFlags.InvokeMethod,
						                                        null, objActionClass, objArgs);
				// Convert.ToString turns a null message into an empty string, so the caller never
				// gets null back.
				strErrorMessage = Convert.ToString(objArgs[1]);
				return Convert.ToBoolean(objReturn);		    
			}
		    else
		    {
		      return true;
		    }
        }

        public bool validatePageAfterSavePoint(string strPage, string strSavePointName, string strXmlMCContext, ref string strErrorMessage)
        {   
			//Get the action class instance
			object objActionClass = this.actionClassObjects[strPage];
			//Get the action class type 
		    string strActionClassName =(string) this.actionClassTypes[strPage];
		    if(objActionClass != null)
		    {
				//Create an instance of the caller class
				Assembly assembly = Assembly.GetExecutingAssembly();
				Type typeActionClass = assembly.GetType(strActionClassName);
			
				//Invoke the class method passing the arguments
				BindingFlags bindingAttr = BindingFlags.DeclaredOnly | BindingFlags.Instance | 
										   BindingFlags.Public | BindingFlags.NonPublic;
				// The ref message is the third argument, so the handler's value comes back in
				// objArgs[2].
				object[] objArgs =  {strSavePointName,strXmlMCContext,strErrorMessage};

				//Invoke the action class method and return the value
 				object objReturn = typeActionClass.InvokeMember("validatePageAfterSavePoint", bindingAttr | BindingFlags.InvokeMethod,
														        null, objActionClass, objArgs);
				strErrorMessage = Convert.ToString(objArgs[2]);
				return Convert.ToBoolean(objReturn);	
		    }
            else
            {
              return true;
            }
        }

        public void doAfterContextSave(string strPage, string strXmlMCContext)
        {
		    //Get the class instance for a page name
		    object objActionClass = this.actionClassObjects[strPage];
			//Get the class type for a page name
		    string strActionClassName =(string) this.actionClassTypes[strPage];
		    if(objActionClass != null)
		    {
				//Create an instance of the caller class
				Assembly assembly = Assembly.GetExecutingAssembly();
				Type typeActionClass = assembly.GetType(strActionClassName);
			
				//Invoke method 
				BindingFlags bindingAttr = BindingFlags.DeclaredOnly | BindingFlags.Instance | 
										   BindingFlags.Public | BindingFlags.NonPublic;
				object[] objArgs =  {strXmlMCContext};
				typeActionClass.InvokeMember("doAfterContextSave", bindingAttr | BindingFlags.InvokeMethod, 
											 null, objActionClass, objArgs);
		    }
        }
    }
}
