using System;
using System.Web;
using System.Net;
using System.Text.RegularExpressions;

namespace fenritro
{
	public class JMTools
	{
		public JMTools()
		{
		}

		/// <summary>
		/// True if any address of this host equals the licence IP, starts with "192.168" or starts
		/// with "127". Every address is checked, with no early exit.
		/// </summary>
		public static bool checkLocalIP(string strLicIP)
		{
			bool retParam = false;

			string strHostName="";
			string thisIpAddress="";

			strHostName = Dns.GetHostName();
			IPHostEntry IpEntry = Dns.GetHostByName(strHostName);
			foreach(IPAddress tmpIPAddress in IpEntry.AddressList)
			{
				thisIpAddress = tmpIPAddress.ToString();
				if(thisIpAddress.Equals(strLicIP))
				{
					retParam=true;
				}
				if(thisIpAddress.Substring(0,7) == "192.168")
				{
					retParam=true;
				}
				if(thisIpAddress.Substring(0,3) == "127")
				{
					retParam=true;
				}
			}
			return retParam;
		}
		public class EmailValidator {
			private string account;
			private string domain;
			private string inputemail;

			//Function to quickly check the Validity of an email address.
			public static bool Valid(string email ,bool DomainExtensionrequired) {
				EmailValidator newEval = new EmailValidator(email, DomainExtensionrequired);
				bool r = newEval.IsValid;
				newEval = null;
				return r;
			}

			private bool syntaxvalid = false;

			//Constructor
			public EmailValidator(string email, bool DomainExtensionrequired) {
				inputemail = email;
				// Remove any < and > from the string (only matters when the string comes from outlook)

				string retval = RemoveBrackets(email);
				retval = Trim(retval);
				if (!CrackEmail(retval)) return;
				if (!DomainValid(DomainExtensionrequired)) return;
				if (DomainExtensionrequired && !DomainExtensionValid()) return;
				syntaxvalid = true;
			}

			//Function that breaks apart the email address into account and domain.
			private bool CrackEmail(string email) {
				Regex smatches;
				Match m;
				bool returnval = false;
				try {
					// RightToLeft with lazy groups splits at the last '@': "a@b@c" gives account
					// "a@b" and domain "c". Any exception counts as no match.
					smatches = new Regex(@"^(.+?)\@(.+?)$", RegexOptions.Singleline | RegexOptions.RightToLeft);
					if (smatches.IsMatch(email)) {
						m = smatches.Match(email);
						account = m.Groups[1].Value;
						domain = m.Groups[2].Value;
						m = null;
						returnval = true;
					}
					smatches = null;
				} catch {
					returnval = false;
				}
				return returnval;
			}

			//Function to strip enclosing <> from <aaa@bbb> or <>
			private string RemoveBrackets(string input) {
				string returnval = null;
				// "^\<*" can match empty at the start, so IsMatch is true for any string and the
				// replacement always runs: "<<a@b>>" becomes "a@b".
				Regex rXlt = new Regex("^\\<*|\\>*$",(RegexOptions.Singleline | RegexOptions.IgnoreCase));
				if (rXlt.IsMatch(input)) {
					returnval = rXlt.Replace(input, "");
				}
				rXlt = null;
				return returnval;
			}

			//TRIM function to remove leading and trailing blanks.
			private string Trim(string input) {
				string returnval = null;
				// Like RemoveBrackets, this pattern matches every string, so the trimmed text is
				// always returned.
				Regex rXlt = new Regex("^\\s*|\\s*$",(RegexOptions.Singleline | RegexOptions.IgnoreCase));
				if (rXlt.IsMatch(input)) {
					returnval = rXlt.Replace(input, "");
				}
				rXlt = null;
				return returnval;
			}

			//Function to check the validity of the domain.
			private bool DomainValid(bool DomainExtensionrequired) {
				bool bMatch;
				Regex rMatch;
				string pat,theString;
				// With an extension required, the domain needs dot-ended labels plus a 2 to 6
				// letter suffix: "mail.example.com" passes, "localhost" fails. Without one, a dot
				// is appended, so "localhost" passes as "localhost.".
				if(DomainExtensionrequired) {
					pat = @"^((([a-z0-9-]+)\.)+)[a-z]{2,6}$";
					theString=domain;
				} else {
					pat = @"^((([a-z0-9-]+)\.)+)$";
					theString=domain + ".";
				}
			
				rMatch = new Regex(pat, (RegexOptions.Singleline | RegexOptions.IgnoreCase));
				bMatch = rMatch.IsMatch(theString);
				rMatch = null;
				return bMatch;
			}

			//Function to check the domain extension.
			private bool DomainExtensionValid() {
				bool bMatch;
				Regex rMatch;
				string pat="";
				// Not anchored at the start, so only the final ".xx" suffix is tested,
				// case-insensitively. It allows two-letter country codes or the generic names
				// listed below.
				pat += @"\.(";
				pat += "a[c-gil-oq-uwz]|";
				pat += "b[a-bd-jm-or-tvwyz]|";
				pat += "c[acdf-ik-orsuvx-z]|";
				pat += "d[ejkmoz]|";
				pat += "e[ceghr-u]|";
				pat += "f[i-kmorx]|";
				pat += "g[abd-ilmnp-uwy]|";
				pat += "h[kmnrtu]|";
				pat += "i[delm-oq-t]|";
				pat += "j[emop]|";
				pat += "k[eg-imnprwyz]|";
				pat += "l[a-cikr-vy]|";
				pat += "m[acdghk-z]|";
				pat += "n[ace-giloprtuz]|";
				pat += "om|";
				pat += "p[ae-hk-nrtwy]|";
				pat += "qa|";
				pat += "r[eouw]|";
				pat += "s[a-eg-ort-vyz]|";
				pat += "t[cdf-hjkm-prtvwz]|";
				pat += "u[agkmsyz]|";
				pat += "v[aceginu]|";
				pat += "w[fs]|";
				pat += "y[etu]|";
				pat += "z[admrw]|";
				//Original Top Level Domains (.com .edu .net .org .gov .mil .int)
				//And some new tld's - .biz .pro .name .aero .museum .coop .info 
				pat += "com|edu|net|org|mil|gov|biz|pro|aero|coop|info|name|int|museum";
				pat += ")$";
				rMatch = new Regex(pat, (RegexOptions.Singleline | RegexOptions.IgnoreCase));
				bMatch = rMatch.IsMatch(domain);
				rMatch = null;
				return bMatch;
			}
			public bool IsValid {
				get {
					return syntaxvalid;
				}
			}
			public string Domain {
				get {
					return domain;
				}
			}
			public string Account {
				get {
					return account;
				}
			}
			public string Address {
				get {
					return inputemail;
				}
			}
		} 
		public class licenceElements
		{
			public string strIP;
			public string nbPages;
			public string nbSessions;
			public string nbStoredProc;
			public string nbSavePoints;
			public string[] allDomains;

			private string strThisLicence;


			public licenceElements(string strLicence)
			{
				strThisLicence=strLicence;


			}
			public string extractLicenceInfo()
			{
				string retXML = "";

				// Decryption runs outside the try, so Base64 or cipher errors propagate to the
				// caller.
				string strUnencryptedKey = CryptoDecrypt.decrypt(strThisLicence); 
				
				try
				{

					//The format of the decrypted licence is
					// IP Nb of pages nb of stored Proc nb of savepoints nb of JM session (just for information here), list of Domains
					string[] keys = strUnencryptedKey.Split(';');
					
					strIP = keys[0];
					//Now we need to check if the inputed IP is in the list returned from the system
					//now see if any match from the host name to get host IP
					if(!JMTools.checkLocalIP(strIP))
					{
						retXML = "<result>Licence is invalid</result>";
						nbPages = "10";
						nbStoredProc = "2";
						nbSavePoints = "2";
						nbSessions = "2";


					} else {
						nbPages = keys[1];
						nbStoredProc = keys[2];
						nbSavePoints = keys[3];
						nbSessions = keys[4];
					} 
					allDomains = new string[keys.Length - 5];
					for(int i=5;i<keys.Length;i++)
					{
						allDomains[i-5] = keys[i];


					}
					retXML = "<result>Licence is valid</result>";
				}
				catch(Exception e)
				{
					// Fewer than five fields throw when indexing, and the result is reported as
					// invalid.
					retXML = "<result>Licence is invalid</result>";
				}
				return retXML;


			}
		}


	}
}
