using System;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace FenriTro
{
	/// <summary>
	/// Summary description for JMTools
	/// </summary>
	public class JMTools {
		/// <summary>
		/// Checks whether the local IP is equal to the specified IP
		/// </summary>
		/// <param name="strLicIP">contains the IP expected for the local machine</param>
		/// <returns>true or false</returns>
		public static bool CheckLocalIP(string strLicIP){
			// Returns true if any local address equals strLicIP, or if any local address starts
			// with "192.168" or "127".
			bool ipok=false;
			string localHostName ="";
			string myIP="";		
			localHostName = System.Net.Dns.GetHostName();
			System.Net.IPHostEntry thisMachine = System.Net.Dns.GetHostByName(localHostName);
			// Every address of the host is checked, so one match is enough.
			foreach (System.Net.IPAddress address in thisMachine.AddressList)
			{
				myIP=address.ToString();
				if(myIP.Equals(strLicIP)){
					ipok=true;
				}//fin if
				//Utiliser plutot ca pour debugger : IP locale
				if(myIP.Substring(0,7)=="192.168"){
					ipok=true;
				}
				if(myIP.Substring(0,3)=="127"){
					ipok=true;
				}
			}    //fin foreach    
			return ipok;
		}
		/// <summary>
		/// Checks whether an email address looks valid or not
		/// </summary>
		public class EmailValidator
		{
			/// <summary>
			/// Quick method to validate an email address
			/// </summary>
			/// <param name="email">Email address to validate</param>
			/// <param name="domainExtensionRequired">determines if the email HAS to have a domain extension (.com, .org, etc.)</param>
			public static bool Valid(string email, bool domainExtensionRequired) 
			{
				// Every check runs in the constructor; IsValid only reports the result.
				EmailValidator emailValidator = new EmailValidator(email,domainExtensionRequired);
				bool valid=emailValidator.IsValid;
				emailValidator=null;
				return valid;
			}

			private bool syntaxvalid = false;
			private string account;
			private string domain;
			private string inputemail;

			/// <summary>
			/// Check an email address against all validation checks
			/// </summary>
			/// <param name="email">Email address to validate</param>
			/// <param name="domainExtensionRequired">determines if the email HAS to have a domain extension (.com, .org, etc.)</param>
			public EmailValidator(string email, bool domainExtensionRequired) 
			{
			
				// The raw input is kept for Address, before brackets and whitespace are removed.
				inputemail = email;
			
				// remove surrounding < > if present
				string RemovedBrackets = RemoveBrackets(email);
				// trim whitespace
				RemovedBrackets = Trim(RemovedBrackets);
				// check email syntax
				if (!CrackEmail(RemovedBrackets)) return;

				// check domain validity
				if (!DomainValid(domainExtensionRequired)) return;
				
				//check domainextension
				if(domainExtensionRequired && !(DomainExtensionValid())){
					return;
				}
				
				syntaxvalid = true;	
			}
			/// <summary>
			/// Splits the email address string into account and domain portions
			/// </summary>
			/// <param name="email">the email to check</param>
			/// <returns>Whether the function was able to recognise the string as an email</returns>
			private bool CrackEmail(string email) {
				
				bool cracked = false;
				Regex re = new Regex( @"^(.+?)\@(.+?)$", RegexOptions.RightToLeft|RegexOptions.Singleline);
				if (re.IsMatch(email)) 
				{
					Match m = re.Match(email);
					account = m.Groups[1].Value;
					domain = m.Groups[2].Value;
					m=null;
					cracked = true;
				}
				re=null;
				return cracked;
			}
			/// <summary>
			/// Removes surrounding brackets "&lt;" from incoming email string. This was necessary to change the way email addresses (foo@bar.com) and friendly names (Any Name &lt;foo@bar.com&gt;)
			/// are stored in the database.
			/// </summary>
			/// <param name="input">the input email address to check</param>
			/// <returns>variation on input with surrounding &lt; &gt; removed 
			/// eg: foo@bar.com for &lt;foo@bar.com&gt; - intial syntax check then works properly
			/// </returns>
			private string RemoveBrackets(string input) {
				string s = null;
				Regex re = new Regex( @"^\<*|\>*$", RegexOptions.IgnoreCase|RegexOptions.Singleline);
				if (re.IsMatch(input)) 
				{
					s = re.Replace(input, "");
				}
				re=null;
				return s;
			}
			/// <summary>
			/// Trims whitespace from front and back of email address.
			/// </summary>
			/// <param name="input">
			/// the input email address to check
			/// </param>
			/// <returns>
			/// variation on input with whitespace removed from front and back
			/// </returns>
			private string Trim(string input) {
				string s = null;
				Regex re = new Regex( @"^\s*|\s*$", RegexOptions.IgnoreCase|RegexOptions.Singleline);
				if (re.IsMatch(input)) 
				{
					s = re.Replace(input, "");
				}
				re=null;
				return s;
			}
			/// <summary>
			/// Determines if the email's domain portion has a valid syntax
			/// </summary>
			/// <param name="domainExtensionRequired">determines if the email HAS to have a domain extension (.com, .org, etc.)</param>
			/// <returns>
			/// Whether domain looks valid
			/// </returns>
			private bool DomainValid(bool domainExtensionRequired) {
				
				bool b;
				Regex re;
				string regExpr;
				string str;
				if(domainExtensionRequired){
					//should have an extension
					regExpr = @"^((([a-z0-9-]+)\.)+)[a-z]{2,6}$";
					str=domain;
				} else {
					//don't check for extension
					//need a . tho because of purposes
					regExpr = @"^((([a-z0-9-]+)\.)+)$";
					// A dot is appended so a bare host such as "localhost" becomes "localhost."
					// and matches the dotted-label pattern.
					str=domain+".";
				}
				//validate email against regex
				re = new Regex(regExpr,RegexOptions.IgnoreCase|RegexOptions.Singleline );
				b = re.IsMatch(str);
				re=null;
				
				
				return b;
			}
			/// <summary>
			/// Determines domain extension validity
			/// </summary>
			/// <returns>returns true or false depending whether the email's extension is valid</returns>
			private bool DomainExtensionValid() {
				bool b;
				Regex re;
				string regExpr="";
				// The pattern is anchored only at the end, so it tests the domain's final suffix,
				// e.g. "x.co.uk" passes on ".uk".
				regExpr+=@"\.(";
				regExpr+=@"a[c-gil-oq-uwz]|";
				regExpr+=@"b[a-bd-jm-or-tvwyz]|";
				regExpr+=@"c[acdf-ik-orsuvx-z]|";
				regExpr+=@"d[ejkmoz]|";
				regExpr+=@"e[ceghr-u]|";
				regExpr+=@"f[i-kmorx]|";
				regExpr+=@"g[abd-ilmnp-uwy]|";
				regExpr+=@"h[kmnrtu]|";
				regExpr+=@"i[delm-oq-t]|";
				regExpr+=@"j[emop]|";
				regExpr+=@"k[eg-imnprwyz]|";
				regExpr+=@"l[a-cikr-vy]|";
				regExpr+=@"m[acdghk-z]|";
				regExpr+=@"n[ace-giloprtuz]|";
				regExpr+=@"om|";
				regExpr+=@"p[ae-hk-nrtwy]|";
				regExpr+=@"qa|";
				regExpr+=@"r[eouw]|";
				regExpr+=@"s[a-eg-ort-vyz]|";
				regExpr+=@"t[cdf-hjkm-prtvwz]|";
				regExpr+=@"u[agkmsyz]|";
				regExpr+=@"v[aceginu]|";
				regExpr+=@"w[fs]|";
				regExpr+=@"y[etu]|";
				regExpr+=@"z[admrw]|";
				regExpr+=@"com|";
	 			regExpr+=@"edu|";
	 			regExpr+=@"net|";
	 			regExpr+=@"org|";
	 			regExpr+=@"mil|";
	 			regExpr+=@"gov|";
				regExpr+=@"biz|";
				regExpr+=@"pro|";
				regExpr+=@"aero|";
				regExpr+=@"coop|";
				regExpr+=@"info|";
				regExpr+=@"name|";
				regExpr+=@"int|";
				regExpr+=@"museum";
				regExpr+=@")$";
				re = new Regex(regExpr,RegexOptions.IgnoreCase|RegexOptions.Singleline );
				b = re.IsMatch(domain);
				re=null;
				return b;
			}
			/// <summary>
			/// Indicates if email passed syntax check. Doesn't guarantee email is actually valid - merely that it looks valid.
			/// </summary>
			public bool IsValid 
			{ 
				get
				{
					return syntaxvalid;
				}
			}
			/// <summary>
			/// Returns the domain portion of the email
			/// </summary>
			public string Domain
			{ 
				get
				{
					return domain;
				}
			}
			/// <summary>
			/// Returns the account portion of the email
			/// </summary>
			public string Account
			{ 
				get
				{
					return account;
				}
			}
			/// <summary>
			/// Retruns the email address
			/// </summary>
			public string Address
			{ 
				get
				{
					return inputemail;
				}
			}
		}
		/// <summary>
		/// Holds the fields of a decrypted, semicolon-separated licence string.
		/// </summary>
		public class LicenceElements{
			//The licence number contains the IP address of the server, 
			//the number of pages accessible, the number of stored procedures, 
			//the number of save points and the number of sessions possible.

			private string strIP;
			private string NBPages;
			private string NBSessions;
			private string NBStoredProc;
			private string NBSavePoints;
			public string[] allDomains;
			private string strThisLicence;
			public string GetStrIP(){
				return strIP;
			}
			public string GetNBPages(){
				return NBPages;
			}
			public string GetNBSessions(){
				return NBSessions;
			}
			public string GetNBStoredProc(){
				return NBStoredProc;
			}
			public string GetNBSavePoints(){
				return NBSavePoints;
			}
			public LicenceElements(string strLicence){
				strThisLicence=strLicence;
			}
			public string ExtractLicenceInfo(){
				string thisLic="";
				string licStr=CryptoDecrypt.Decrypt(strThisLicence);
				//Inserts elements in an array
				try{
					// With fewer than five fields, the IndexOutOfRangeException handler below
					// returns the incomplete-licence message.
					string[] parseLic=licStr.Split(';');
					strIP=parseLic[0];
					if(!(CheckLocalIP(strIP))){						
						thisLic="<result>Licence is invalid</result>";						
						//assigns temporary values
						NBPages="10";
						NBStoredProc="2";
						NBSavePoints="2";
						NBSessions="2";
					} else {
						NBPages=parseLic[1];
						NBStoredProc=parseLic[2];
						NBSavePoints=parseLic[3];
						NBSessions=parseLic[4];
					}
					// Everything after the fifth field is a domain; exactly five fields gives an
					// empty array.
					allDomains=new string[parseLic.Length-5];
					for(int i=5;i<parseLic.Length;i++){
						allDomains[i-5]=parseLic[i];
					}
					thisLic="<result>Licence is valid</result>";
				}catch(IndexOutOfRangeException){
					thisLic="<result>Licence does not contain all the necessary elements</result>";
				}
				return thisLic;
			}
		}
	}
}
