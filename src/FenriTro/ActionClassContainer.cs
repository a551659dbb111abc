using System;
using System.Collections;
using System.Data.SqlClient;
using System.Web;
using System.Web.UI;
using System.Reflection;

namespace FenriTro{
/// <summary>
/// Holds at most one action class instance per page key, with its type name kept under the same key
/// for the later reflective calls.
/// </summary>
public class ActionClassContainer{
	//Used to reference actionclasses by pagename,pname should be unique
	private Hashtable actionClassObjects;
	/// <summary>
	/// Always keyed like actionClassObjects. Both tables gain and lose an entry together.
	/// </summary>
	private Hashtable actionClassTypes;
	private System.Web.SessionState.HttpSessionState sessionObject;
	
	public ActionClassContainer(){
		actionClassObjects = new Hashtable();
		actionClassTypes = new Hashtable();		
		
	}
	//Note the signature of this method,it has been changed to include a string declaring the page
	//that this actionClass applies to.
	public bool InstantiateActionClass(string strActionClassName,string strPage)
	{
		// Returns false and changes nothing when the page already has a class. Failures leave a
		// message in Session["ERROR"] and also return false.
		Object obj;
		Type ObjType;
		//Lets see we will limit the use of the method to one actionclass per page.
		if (actionClassObjects[strPage] == null)
		{
			//We will now place a living Actionclass in the reserved hashtable space "strPage".
			ObjType=null;
			try{								 		
				//We iterate through all assesmblies in the loaded app domain,not only our own.
				foreach(Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				{
					
					// The name must be namespace-qualified. If two loaded assemblies hold the same
					// full name, the second Add under the same page key throws ArgumentException,
					// which is not caught here.
					ObjType = a.GetType(strActionClassName);
					if(ObjType != null)
					{
						//Lets make an instance and store it in the hashtable with our key.
						obj = Activator.CreateInstance(ObjType);							
						// Activator needs a public parameterless constructor. A constructor that
						// throws surfaces as the TargetInvocationException caught below.
						actionClassObjects.Add(strPage,obj);
						//No errors,put the classname into the classtypes hash also.
						actionClassTypes.Add(strPage,strActionClassName);
					}
				}
				//A name that no assembly holds is reported by the ArgumentNullException catch below.
				if (actionClassObjects[strPage] == null)
					throw new ArgumentNullException("strActionClassName");
				return true;
			}
			catch(System.Reflection.TargetInvocationException)
			{
				// Reads HttpContext.Current, so this only works while a request is running.
				sessionObject=HttpContext.Current.Session;
				sessionObject["ERROR"]="The ActionClass " + strActionClassName + " could not be instantiated.";
				sessionObject["ERROR"]= sessionObject["ERROR"] +"The constructor of the object class threw an exception. ";
				return false;
			}
			catch(ArgumentNullException)
			{
				sessionObject=HttpContext.Current.Session;
				sessionObject["ERROR"]="The type of " + strActionClassName + " could not be found in the ";
				sessionObject["ERROR"]= sessionObject["ERROR"] + "running assembly. Make sure the type exists.";
				return false;
			}
		}
		// A page that already has a class is left untouched.
		return false;
	}

	//Deletes/disposes the actionclass for the given page if it exists.
	//This function returns true if an existing class was found.
	public bool DisposeActionClass(string strPage){
		// Removing a missing key does nothing, so a page without a class just yields false.
		bool FoundObject = actionClassObjects.Contains(strPage);
		actionClassObjects.Remove(strPage);
		actionClassTypes.Remove(strPage);
		return FoundObject;
	}
	
	
	//These functions are the one responsible for calling various methods in the actionClass
	//attached to a page.
	public void DoBeforeDisplay(string strPage,string strXmlMCContext)
	{
		//This function is called before each display.
		
		Object obj=actionClassObjects[strPage];
		// The type is searched again in every assembly on each call, and the first assembly
		// holding it wins. DeclaredOnly means the method must be declared on that type itself.
		string strType = (string)actionClassTypes[strPage];
		
		// Pages without an action class are skipped without any call.
		if (obj != null)
		{
		 
			//We iterate through all assesmblies in the loaded app domain,not only our own.
			foreach(Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				
				Type ObjType = a.GetType(strType);
				if(ObjType != null)
				{
					//InvokeMember(MethodName,binding flags,Invokeattr,binder,object,object array)
					ObjType.InvokeMember("DoBeforeDisplay", 
						BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod,  
						null,
						obj,
						new Object[] {strXmlMCContext});
					return;
				}
			}
		}
		return;
	}
	
	
	
	public bool ValidatePageBeforeSavePoints(string strPage,Hashtable pageInputs,out string strErrorMessage)
	{
		Object obj =actionClassObjects[strPage];
		string strType = (string)actionClassTypes[strPage];
		strErrorMessage="";

		if (obj != null)
		{
		 
			//We iterate through all assesmblies in the loaded app domain,not only our own.
			foreach(Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				
				Type ObjType = a.GetType(strType);
				if(ObjType != null)
				{
					// The out argument travels in the object array. InvokeMember writes the
					// callee's value back into parameters[1], which is read back below.
					Object[] parameters=new Object[2];
					parameters[0] = pageInputs;
					parameters[1] = strErrorMessage;					
					//InvokeMember(MethodName,binding flags,Invokeattr,binder,object,object array)
					Object result=ObjType.InvokeMember("ValidatePageBeforeSavePoints", 
						BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod,  
						null,
						obj,
						parameters);
					strErrorMessage = (string)parameters[1];
					return (bool)result;
				}
			}
			// A registered class whose type is no longer found fails validation, while a page with
			// no class at all passes.
			return false;
		}
		return true;
	}
	
	
	public bool ValidatePageAfterSavePoint(string strPage,string strSavePointName,string strXmlMCContext,out string strErrorMessage)
	{
		strErrorMessage="";
		Object obj =actionClassObjects[strPage];
		string strType = (string)actionClassTypes[strPage];

		if (obj != null)
		{
		 
			//We iterate through all assesmblies in the loaded app domain,not only our own.
			foreach(Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				
				Type ObjType = a.GetType(strType);
				if(ObjType != null)
				{
					// Same out-parameter handling as above, with the message coming back in
					// parameters[2].
					Object[] parameters=new Object[3];
					parameters[0] = strSavePointName;
					parameters[1] = strXmlMCContext;
					parameters[2]=strErrorMessage;					
					//InvokeMember(MethodName,binding flags,Invokeattr,binder,object,object array)
					Object result=ObjType.InvokeMember("ValidatePageAfterSavePoint", 
						BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod,  
						null,
						obj,
						parameters);
					strErrorMessage = (string)parameters[2];
					return (bool)result;
				}
			}
			return false;
		}
		return true;
	}
	
	/// <summary>
	/// Like DoBeforeDisplay, this does nothing when the page has no class or its type is not found.
	/// </summary>
	public void DoAfterContextSave(string strPage,string strXmlMCContext)
	{
		Object obj =actionClassObjects[strPage];
		string strType = (string)actionClassTypes[strPage];

		if (obj != null)
		{
		 
			//We iterate through all assesmblies in the loaded app domain,not only our own.
			foreach(Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				
				Type ObjType = a.GetType(strType);
				if(ObjType != null)
				{
					//InvokeMember(MethodName,binding flags,Invokeattr,binder,object,object array)
					ObjType.InvokeMember("DoAfterContextSave", 
						BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.InvokeMethod,  
						null,
						obj,
						new Object[] {strXmlMCContext});
					return;
				}
			}
		}
		return;
	}		
}
}
