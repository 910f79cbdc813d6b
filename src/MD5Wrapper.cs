/*
 * Hashes a string with MD5 and returns the 16-byte digest as 32 lowercase hex characters, after
 * encoding the input as ASCII.
 */
using System;
using System.Text;
using System.Security.Cryptography;

namespace lj2blogger
{
	public class MD5Wrapper
	{
		public MD5Wrapper()
		{
		}

		public static string MD5_string(string plainText)
		{
			MD5 md5 = new MD5CryptoServiceProvider();
			byte[] encodedBytes = Encoding.ASCII.GetBytes(plainText);
			byte[] hash = md5.ComputeHash(encodedBytes);

			// turn it into a string:
			StringBuilder ret = new StringBuilder();
			foreach (byte b in hash)
			{
				// PadLeft keeps leading zeros, so byte 10 gives 0a rather than a.
				ret.Append(Convert.ToString(b, 16).PadLeft(2, '0'));
			}
			return ret.ToString();
		}
	}

}
