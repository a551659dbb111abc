/*
 * Encrypts a string with Triple DES in ECB mode, keyed by the MD5 hash of a fixed ASCII string. It
 * returns Base64 text that CryptoDecrypt turns back into the string.
 */
using System; 
using System.Security.Cryptography; 
using System.Text; 

namespace FenriTro
{
	public class CryptoEncrypt
	{
		 public static string  encrypt(string original)
		{

			using (var des = new TripleDESCryptoServiceProvider () )
			{
				string key = "YOUR_ENCRYPTION_KEY";
				string encrypted;
				MD5CryptoServiceProvider  hashmd5 = new MD5CryptoServiceProvider();				
				byte[] keyHash = hashmd5.ComputeHash( System.Text.Encoding.ASCII.GetBytes(key));
				hashmd5 = null;
 
				des.Key=keyHash;
				des.Mode=CipherMode.ECB;
				// ASCII encoding turns each non-ASCII character into '?', so such text does not
				// come back unchanged.
				byte[] round_1     =  System.Text.Encoding.ASCII.GetBytes(original);			
				encrypted  = Convert.ToBase64String (des.CreateEncryptor ().TransformFinalBlock (round_1, 0, round_1.Length ) );			
				round_1 = null;
				des.Clear ();
 			return encrypted ;
			}
			
		}
	}
}
