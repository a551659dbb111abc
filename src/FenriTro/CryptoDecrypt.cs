/*
 * Reverses CryptoEncrypt: decodes Base64, then decrypts with Triple DES in ECB mode. The key is
 * the MD5 hash of a fixed ASCII string, so both classes must use the same key text and settings.
 */
using System; 
using System.Security.Cryptography; 
using System.Text; 

namespace FenriTro
{
	public class CryptoDecrypt
	{
		
		public static string  Decrypt(string encrypted)
		{
			using (var des = new TripleDESCryptoServiceProvider () ) 
			{
				byte[] encryptedArr;
				string decrypted;
				string key = "YOUR_ENCRYPTION_KEY";
				MD5CryptoServiceProvider  hashmd5 = new MD5CryptoServiceProvider();				
				byte[] keyHash = hashmd5.ComputeHash( System.Text.Encoding.ASCII.GetBytes(key));
				hashmd5 = null;			
				des.Key = keyHash;
				des.Mode = CipherMode.ECB;
 
				encryptedArr =  Convert.FromBase64String(encrypted);
			
				// An input whose decoded length is not a multiple of eight bytes makes
				// TransformFinalBlock throw.
				decrypted= System.Text.Encoding.ASCII.GetString ( des.CreateDecryptor().TransformFinalBlock (encryptedArr, 0, encryptedArr.Length ) );
				des.Clear();
				return decrypted;
			}
			
		}
	}
}
