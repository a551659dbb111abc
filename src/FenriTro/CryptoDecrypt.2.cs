/*
 * Decodes a Base64 string and decrypts it with Triple DES in ECB mode, keyed by the MD5 hash of a
 * fixed seed, returning the result as ASCII text; malformed Base64 or a failed decryption throws
 * to the caller.
 */
using System;
using System.Security.Cryptography;
using System.Text;
namespace fenritro
{
	public class CryptoDecrypt 
	{
		public static string decrypt(string encrypted) 
		{
			string strReturnValue;
			string seed = "LICENCE_SEED_PLACEHOLDER";
			TripleDESCryptoServiceProvider myProvider;
	
			MD5CryptoServiceProvider md5Hasher = new MD5CryptoServiceProvider();
			byte[] passwordHash = md5Hasher.ComputeHash(Encoding.ASCII.GetBytes(seed));
			md5Hasher = null;
 
			myProvider = new TripleDESCryptoServiceProvider();
			// The MD5 digest is 16 bytes, a key length Triple DES accepts.
			myProvider.Key = passwordHash;
			myProvider.Mode = CipherMode.ECB;
  
			byte[] decBytes;
			decBytes = Convert.FromBase64String(encrypted);
			strReturnValue = Encoding.ASCII.GetString(myProvider.CreateDecryptor().TransformFinalBlock(decBytes,0,decBytes.Length));
			myProvider = null; 
			return strReturnValue;
		}
	}
}
